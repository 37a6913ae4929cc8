/*
 * Holds one X.509 certificate decoded from DER and exposes its fields as strings and ints by
 * handing it to ASN1Fields. Decode replaces the held certificate and Reset drops it. While no
 * certificate is held, every getter returns an empty string or -1 and Export returns -1, because
 * ASN1Fields handles a null certificate that way.
 */
using System.Security.Cryptography.X509Certificates;

namespace com.renterix.security
{
    /// <summary>
    /// Reads an X.509 certificate.
    /// </summary>
    public class ASN1CertificateX509 : ASN1Reader
    {
        /// <summary>
        /// Null before a decode and after a reset; this null is what makes the getters report no
        /// data.
        /// </summary>
        private X509Certificate2 certificado;

        protected override void Decode(byte[] der)
        {
            // The loader throws on bytes it cannot read as a certificate, and the assignment then
            // never happens, so the previous value stays in place.
            certificado = X509CertificateLoader.LoadCertificate(der);
        }

        protected override void Reset()
        {
            certificado = null;
        }

        public int Export(int contentType, string password, string path)
        {
            return ASN1Fields.Export(certificado, contentType, password, path);
        }

        public int IsRecognizedHardwareCertificate()
        {
            return ASN1Fields.IsRecognizedHardwareCertificate(certificado);
        }

        public string GetCertBases()
        {
            return ASN1Fields.Bases(certificado);
        }

        public string GetCertCN()
        {
            return ASN1Fields.CN(certificado);
        }

        public string GetCertCRLDistritution()
        {
            return ASN1Fields.CRLDistritution(certificado);
        }

        /// <summary>
        /// index counts the certificate's extensions in their stored order, from 0; the result is
        /// -1 for an index outside them, otherwise 1 if critical and 0 if not.
        /// </summary>
        public int GetCertExtCritical(int index)
        {
            return ASN1Fields.ExtCritical(ASN1Fields.Extensions(certificado), index);
        }

        public string GetCertExtName(int index)
        {
            return ASN1Fields.ExtName(ASN1Fields.Extensions(certificado), index);
        }

        public string GetCertExtOID(int index)
        {
            return ASN1Fields.ExtOID(ASN1Fields.Extensions(certificado), index);
        }

        public string GetCertExtValue(int index)
        {
            return ASN1Fields.ExtValue(ASN1Fields.Extensions(certificado), index);
        }

        /// <summary>
        /// The thumbprint, which .NET computes over the certificate's DER with SHA-1; that is why
        /// GetCertHashAlgorithm gives a fixed answer.
        /// </summary>
        public string GetCertHash()
        {
            return ASN1Fields.Hash(certificado);
        }

        public string GetCertHashAlgorithm()
        {
            return ASN1Fields.HashAlgorithm(certificado);
        }

        public string GetCertIssuer()
        {
            return ASN1Fields.Issuer(certificado);
        }

        public string GetCertNotAfter()
        {
            return ASN1Fields.NotAfter(certificado);
        }

        public string GetCertNotBefore()
        {
            return ASN1Fields.NotBefore(certificado);
        }

        public int GetCertNumExts()
        {
            return ASN1Fields.NumExts(certificado);
        }

        public string GetCertPublicKeyAlgorithm()
        {
            return ASN1Fields.PublicKeyAlgorithm(certificado);
        }

        public string GetCertPurposes()
        {
            return ASN1Fields.Purposes(certificado);
        }

        public string GetCertRoute()
        {
            return ASN1Fields.Route(certificado);
        }

        public string GetCertRSAPublicKey()
        {
            return ASN1Fields.RSAPublicKey(certificado);
        }

        public string GetCertSerialNumber()
        {
            return ASN1Fields.SerialNumber(certificado);
        }

        public string GetCertSignature()
        {
            return ASN1Fields.Signature(certificado);
        }

        public string GetCertSignatureAlgorithm()
        {
            return ASN1Fields.SignatureAlgorithm(certificado);
        }

        public string GetCertVersion()
        {
            return ASN1Fields.Version(certificado);
        }
    }
}
