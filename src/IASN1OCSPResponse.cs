/*
 * Declares the COM-visible contract for reading an OCSP response. Encoded data enters only through
 * DecodeBase64 or DecodeByPath. The remaining members read header fields, the single responses,
 * the extensions, the response signature and the embedded certificates. Each list has a count
 * getter and getters that take an index into it, and certificate extensions take the certificate
 * index first and the extension index second. The Guid fixes the interface identifier, and
 * declaration order fixes the slots that early-bound COM clients call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("AE205C29-26B4-42f8-BA14-2CCF90E4D4CF")]
    public interface IASN1OCSPResponse
    {
        
        int DecodeBase64(string base64);

        int DecodeByPath(string path);

        int GetStatus();

        string GetOIDIdentifier();

        string GetOIDNameIdentifier();

        int GetVersion();

        /// <summary>
        /// Responder-ID extensions form their own indexed list, kept apart from the response
        /// extensions read through GetNumExts and the GetExt getters.
        /// </summary>
        int GetNumExtsResponderID();

        string GetExtOIDResponderID(int index);

        string GetExtNameResponderID(int index);

        int GetExtCriticalResponderID(int index);

        string GetExtValueResponderID(int index);


        string GetProducedAt();

        /// <summary>
        /// The count of single responses pairs with the GetResp getters, each of which takes an
        /// index into that list.
        /// </summary>
        int GetNumResponses();

        string GetRespCertIDHashAlgorithm(int index);

        string GetRespCertIDIssuerNameHash(int index);

        string GetRespCertIDSerialNumber(int index);

        /// <summary>
        /// Status and revocation reason come back as int codes, while the revocation, this-update
        /// and next-update times come back as strings.
        /// </summary>
        int GetRespCertStatus(int index);

        string GetRespCertStatusRevTime(int index);

        int GetRespCertStatusRevReason(int index);

        string GetRespCertThisUpdate(int index);

        string GetRespCertNextUpdate(int index);

        int GetNumExts();

        string GetExtOID(int index);

        string GetExtName(int index);

        int GetExtCritical(int index);

        string GetExtValue(int index);

        string GetSignRespHashOID();

        string GetSignRespHashName();

        string GetSignatureResponse();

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

        /// <summary>
        /// Unlike the single-certificate Export in IASN1CertificateX509, the first parameter here
        /// picks the certificate, using the same index as the one-index GetCert getters.
        /// </summary>
        int Export(int index,
                       int contentType,
                       string password,
                       string path);

        int IsRecognizedHardwareCertificate(int index);
    }
}
