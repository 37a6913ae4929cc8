/*
 * Verification stages with fixed values; GettingTimeFromTSA shares the value 12 with the signer
 * and time-stamp enums.
 */
namespace com.renterix
{
    public enum VerifierStatus
    {
        CheckingArguments = 1,
        VerifyingCertificate = 2,
        VerifyingCRL = 3,
        VerifyingSignature = 4,
        CleaningBuffers = 5,
        FinalizedOK = 6,
        VerifyingTimeStamp = 7,
        GettingTimeFromTSA = 12,
        Undefined = -1

    }
}
