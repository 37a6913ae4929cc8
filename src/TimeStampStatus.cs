/*
 * Time-stamp stages with fixed values. FinalizedOK is 8 here but 6 in the other status enums, so
 * raw ints cannot be compared across enums.
 */
namespace com.renterix
{
    public enum TimeStampStatus
    {
        CheckingArguments = 1,
        VerifyingCertificate = 2,
        VerifyingCRL = 3,
        VerifyingSignature = 4,
        CleaningBuffers = 5,
        CommunicatingWithTSA = 6,
        AnalysingTimestamp = 7,
        FinalizedOK = 8,
        GettingTimeFromTSA = 12,
        Undefined = -1

    }
}
