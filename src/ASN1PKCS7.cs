using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using com.renterix.security;

namespace com.renterix
{
    /// <summary>
    /// Esta clase permite la obtencion de campos internos en un archivo en formato SignedData.
    /// Dichos campos son parseados usando la clase ASN1OCSPResponse, ASN1CertificateX509 y ASN1TimeStampToken.
    /// </summary>
    [Guid("FF48BE56-D5FC-4187-A179-089D4BB4199C"), ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ASN1PKCS7 : com.renterix.security.ASN1PKCS7, IASN1PKCS7
    {
    }
}
