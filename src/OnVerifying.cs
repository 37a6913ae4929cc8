/*
 * Declares a callback type that receives one VerifierStatus value per call.
 */
namespace com.renterix
{
    public delegate void OnVerifying(VerifierStatus currentStatus);
}
