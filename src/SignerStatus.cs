/*
 * Signing stages with fixed values; VerifyingCRL is 7 here but 3 in the other status enums.
 */
namespace com.renterix
{
    public enum SignerStatus
    {
        CheckingArguments = 1,
        CalculatingHash = 2,
        Signing = 3,
        CleaningBuffers = 4,
        VerifyingCertificate = 5,
        FinalizedOK = 6,
        VerifyingCRL = 7,
        GettingTimeFromTSA = 12,
        Undefined = -1

    }
}
