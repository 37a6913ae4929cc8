/*
 * Declares the COM-visible contract for reading a time-stamp token. It holds the PKCS#7 member
 * set, followed by the time-stamp fields and a one-index extension list. Encoded data enters only
 * through DecodeBase64 or DecodeByPath. Unlike IASN1TSAResponse, it has no status getters and
 * places IsRecognizedHardwareCertificate among the signer members. Most member names match between
 * the two, but the slot order that early-bound COM clients use differs under their separate Guids.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("55B76A8F-6187-4bde-97CA-C1C66D4166F7")]
    public interface IASN1TimeStampToken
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

        int GetVerifyGlobalSignature();

        /// <summary>
        /// The only verification member that takes an argument, which is a content path; it returns
        /// int like GetVerifyGlobalSignature.
        /// </summary>
        int GetVerifyGlobalSignatureWithContent(string path);

        int GetSubjectIdentifierType(int index);

        /// <summary>
        /// Per-signer attribute counts take the signer index, and the matching OID, name and value
        /// getters take that index and then the attribute index.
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
        /// Takes one index, like the GetCert members, but is declared here, ahead of
        /// ExportSignerCert.
        /// </summary>
        int IsRecognizedHardwareCertificate(int index);

        /// <summary>
        /// ExportSignerCert and the GetSignerCert getters index signers, while Export and the
        /// GetCert getters below index the certificate list counted by GetNumCertificates.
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

        /// <summary>
        /// Certificate extensions take the certificate index first and the extension index second,
        /// and the first index matches the one GetCertNumExts takes.
        /// </summary>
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

        /// <summary>
        /// The remaining getters read time-stamp fields and take no index, apart from the extension
        /// list at the end. Version and ordering return int, and the rest return strings.
        /// </summary>
        string GetOIDIdentifier();

        string GetOIDNameIdentifier();

        int GetVersion();

        string GetPolicy();

        string GethashAlgorithm();

        string GethashedMessage();

        string GetSerialNumber();

        string GetGenTime();

        string GetAccuracy();

        int GetOrdering();

        string GetNonce();

        string GetGeneralName();

        /// <summary>
        /// Counts a one-index extension list kept apart from the two-index certificate extensions;
        /// GetExtOID, GetExtName, GetExtCritical and GetExtValue index into it.
        /// </summary>
        int GetNumExts();

        string GetExtOID(int index);

        string GetExtName(int index);

        int GetExtCritical(int index);

        string GetExtValue(int index);

    }
}
