using com.renterix.security;
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
    /// <summary>
    /// This class is used to parse the CertOIDs, GoodCMSHashes and Digest fields using the ASN1PKCS7 Class
    /// </summary>
    [Guid("0BD67EF1-7F9B-4a16-BEA7-A58D3D3CFF5A"), ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ASN1Util : com.renterix.security.ASN1Util, IASN1Util
    {
    }
}
