/*
 * Declares a callback type that receives one TimeStampStatus value per call.
 */
namespace com.renterix
{
    public delegate void OnTimestamping(TimeStampStatus currentStatus);
}
