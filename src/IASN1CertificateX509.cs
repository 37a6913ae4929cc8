/*
 * Declares the COM-visible contract for reading one X.509 certificate. Encoded data enters only
 * through DecodeBase64 or DecodeByPath. The getters take either no argument or a single extension
 * index, and Export takes a content type, a password and a path. The Guid attribute fixes the
 * interface identifier, and member order sets the slots that early-bound COM clients call.
 * Changing the Guid or reordering members therefore breaks callers that are already compiled
 * against it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("A05E9456-300B-414e-B638-F5F36A4D983E")]
    public interface IASN1CertificateX509
    {

        int DecodeBase64(string base64);

        int DecodeByPath(string path);

        int Export(int contentType,
                       string password,
                       string path);

        int IsRecognizedHardwareCertificate();

        string GetCertBases();

        string GetCertCN();

        string GetCertCRLDistritution();

        int GetCertExtCritical(int index);

        string GetCertExtName(int index);

        string GetCertExtOID(int index);

        string GetCertExtValue(int index);

        string GetCertHash();

        string GetCertHashAlgorithm();

        string GetCertIssuer();

        string GetCertNotAfter();

        string GetCertNotBefore();

        int GetCertNumExts();

        string GetCertPublicKeyAlgorithm();

        string GetCertPurposes();

        string GetCertRoute();

        string GetCertRSAPublicKey();

        string GetCertSerialNumber();

        string GetCertSignature();

        string GetCertSignatureAlgorithm();

        string GetCertVersion();

    }
}
