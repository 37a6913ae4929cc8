using com.renterix.security;
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
    /// <summary>
    /// Esta clase permite el parseo de un OCSPResponse.
    /// </summary>
    [Guid("06BEA7E2-CD06-4f7d-A37E-9396A8FEAD3D"), ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ASN1OCSPResponse : com.renterix.security.ASN1OCSPResponse, IASN1OCSPResponse
    {
    }
}
