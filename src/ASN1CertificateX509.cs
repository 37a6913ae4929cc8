using com.renterix.security;
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
    /// <summary>
    /// This class is used to parse certificates' content.
    /// </summary>
    [Guid("0626E25D-77A1-4bb7-A8F5-CF47DC40D682"), ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ASN1CertificateX509 : com.renterix.security.ASN1CertificateX509, IASN1CertificateX509
    {

    }
}
