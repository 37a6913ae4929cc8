/*
 * Declares a callback type that receives one SignerStatus value per call.
 */
namespace com.renterix
{
    public delegate void OnSigning(SignerStatus currentStatus);
}
