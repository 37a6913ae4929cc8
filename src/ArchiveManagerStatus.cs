/*
 * Archive stages with fixed integer values: 7 to 9 are unassigned, so AnalysingPkcs7 is 10, and
 * Undefined is -1.
 */
namespace com.renterix
{
    public enum ArchiveManagerStatus
    {
        CheckingArguments = 1,
        VerifyingCertificate = 2,
        VerifyingCRL = 3,
        VerifyingSignature = 4,
        CleaningBuffers = 5,
        FinalizedOK = 6,
        AnalysingPkcs7 = 10,
        CreatingFiles = 11,
        Undefined = -1

    }
}
