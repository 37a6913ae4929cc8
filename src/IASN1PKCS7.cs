/*
 * Declares the COM-visible contract for inspecting a PKCS#7 structure that was supplied through
 * DecodeBase64 or DecodeByPath. Its indexed members fall into three families. The first holds
 * per-signer information and attributes, the second each signer's certificate (GetSignerCert), and
 * the third the certificate list carried in the structure (GetCert). Members with two indices take
 * the signer or certificate first and the attribute or extension second. The Guid fixes the
 * interface identifier, and declaration order fixes the slots that early-bound COM clients call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("7622AAA4-5B29-4eb3-A281-1A312685AD90")]
    public interface IASN1PKCS7
    {

        int DecodeBase64(string base64);

        int DecodeByPath(string path);

        int GetIsDetached();

        string GetOIDContentType();

        string GetNameContentType();

        int GetNumSignersInfo();

        int GetSignerVersion(int index);

        string GetOIDDigestAlgorithm(int index);

        string GetNameDigestAlgorithm(int index);

        string GetOIDDigestEncryptionAlgorithm(int index);

        string GetNameDigestEncryptionAlgorithm(int index);

        string GetEncryptedDigest(int index);

        /// <summary>
        /// GetVerifyGlobalSignature takes no argument, while the WithContent variant also takes a
        /// content path; both return int.
        /// </summary>
        int GetVerifyGlobalSignature();

        int GetVerifyGlobalSignatureWithContent(string path);

        int GetSubjectIdentifierType(int index);

        /// <summary>
        /// Signed and unsigned attributes are separate lists for each signer. Each count takes the
        /// signer index, and the matching OID, name and value getters take that index and then the
        /// attribute index.
        /// </summary>
        int GetNumSignedAttributes(int index);

        string GetOIDSignedAttribute(int index,
                                      int index2);

        string GetNameSignedAttribute(int index,
                                       int index2);

        string GetValueSignedAttribute(int index,
                                        int index2);

        int GetNumUnSignedAttributes(int index);

        string GetOIDUnSignedAttribute(int index,
                                        int index2);

        string GetNameUnSignedAttribute(int index,
                                         int index2);

        string GetValueUnSignedAttribute(int index,
                                          int index2);


        /// <summary>
        /// ExportSignerCert and the GetSignerCert getters take a signer index, the same one the
        /// per-signer getters above use. Export and the GetCert getters below instead index the
        /// certificate list counted by GetNumCertificates.
        /// </summary>
        int ExportSignerCert(int index,
                               int contentType,
                               string password,
                               string path);

        string GetSignerCertBases(int index);

        string GetSignerCertCN(int index);

        string GetSignerCertCRLDistritution(int index);

        int GetSignerCertExtCritical(int index,
                                       int index2);

        string GetSignerCertExtName(int index,
                                      int index2);

        string GetSignerCertExtOID(int index,
                                    int index2);

        string GetSignerCertExtValue(int index,
                                      int index2);

        string GetSignerCertHash(int index);

        string GetSignerCertHashAlgorithm(int index);

        string GetSignerCertIssuer(int index);

        string GetSignerCertNotAfter(int index);

        string GetSignerCertNotBefore(int index);

        int GetSignerCertNumExts(int index);

        string GetSignerCertPublicKeyAlgorithm(int index);

        string GetSignerCertPurposes(int index);

        string GetSignerCertRoute(int index);

        string GetSignerCertRSAPublicKey(int index);

        string GetSignerCertSerialNumber(int index);

        string GetSignerCertSignature(int index);

        string GetSignerCertSignatureAlgorithm(int index);

        string GetSignerCertVersion(int index);

        /// <summary>
        /// Counts the certificate list that the one-index GetCert getters, Export and
        /// IsRecognizedHardwareCertificate index into.
        /// </summary>
        int GetNumCertificates();

        string GetCertVersion(int index);

        string GetCertSerialNumber(int index);

        string GetCertSignatureAlgorithm(int index);

        string GetCertIssuer(int index);

        string GetCertNotBefore(int index);

        string GetCertNotAfter(int index);

        string GetCertCN(int index);

        string GetCertPublicKeyAlgorithm(int index);

        string GetCertRSAPublicKey(int index);

        string GetCertHashAlgorithm(int index);

        string GetCertHash(int index);

        string GetCertSignature(int index);

        string GetCertPurposes(int index);

        string GetCertRoute(int index);

        string GetCertCRLDistritution(int index);

        string GetCertBases(int index);

        int GetCertNumExts(int index);

        string GetCertExtOID(int index,
                              int index2);

        string GetCertExtName(int index,
                               int index2);

        int GetCertExtCritical(int index,
                                int index2);

        string GetCertExtValue(int index,
                                int index2);

        int Export(int index,
                       int contentType,
                       string password,
                       string path);

        int IsRecognizedHardwareCertificate(int index);
    }
}
