/*
 * Declares a callback type that receives one ArchiveManagerStatus value per call.
 */
namespace com.renterix
{
    public delegate void OnArchiveManager(ArchiveManagerStatus currentStatus);
}
