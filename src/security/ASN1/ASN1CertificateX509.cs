using System.Security.Cryptography.X509Certificates;

namespace com.renterix.security
{
    /// <summary>
    /// Reads an X.509 certificate.
    /// </summary>
    public class ASN1CertificateX509 : ASN1Reader
    {
        private X509Certificate2 certificado;

        protected override void Decode(byte[] der)
        {
            certificado = X509CertificateLoader.LoadCertificate(der);
        }

        protected override void Reset()
        {
            certificado = null;
        }

        public int Export(int contentType, string password, string path) { return ASN1Fields.Export(certificado, contentType, password, path); }
        public int IsRecognizedHardwareCertificate() { return ASN1Fields.IsRecognizedHardwareCertificate(certificado); }
        public string GetCertBases() { return ASN1Fields.Get(certificado, ASN1Fields.Bases); }
        public string GetCertCN() { return ASN1Fields.Get(certificado, ASN1Fields.CN); }
        public string GetCertCRLDistritution() { return ASN1Fields.Get(certificado, ASN1Fields.CRLDistritution); }
        public int GetCertExtCritical(int index) { return ASN1Fields.ExtCritical(ASN1Fields.Extensions(certificado), index); }
        public string GetCertExtName(int index) { return ASN1Fields.ExtName(ASN1Fields.Extensions(certificado), index); }
        public string GetCertExtOID(int index) { return ASN1Fields.ExtOID(ASN1Fields.Extensions(certificado), index); }
        public string GetCertExtValue(int index) { return ASN1Fields.ExtValue(ASN1Fields.Extensions(certificado), index); }
        public string GetCertHash() { return ASN1Fields.Get(certificado, ASN1Fields.Hash); }
        public string GetCertHashAlgorithm() { return ASN1Fields.Get(certificado, ASN1Fields.HashAlgorithm); }
        public string GetCertIssuer() { return ASN1Fields.Get(certificado, ASN1Fields.Issuer); }
        public string GetCertNotAfter() { return ASN1Fields.Get(certificado, ASN1Fields.NotAfter); }
        public string GetCertNotBefore() { return ASN1Fields.Get(certificado, ASN1Fields.NotBefore); }
        public int GetCertNumExts() { return ASN1Fields.NumExts(certificado); }
        public string GetCertPublicKeyAlgorithm() { return ASN1Fields.Get(certificado, ASN1Fields.PublicKeyAlgorithm); }
        public string GetCertPurposes() { return ASN1Fields.Get(certificado, ASN1Fields.Purposes); }
        public string GetCertRoute() { return ASN1Fields.Get(certificado, ASN1Fields.Route); }
        public string GetCertRSAPublicKey() { return ASN1Fields.Get(certificado, ASN1Fields.RSAPublicKey); }
        public string GetCertSerialNumber() { return ASN1Fields.Get(certificado, ASN1Fields.SerialNumber); }
        public string GetCertSignature() { return ASN1Fields.Get(certificado, ASN1Fields.Signature); }
        public string GetCertSignatureAlgorithm() { return ASN1Fields.Get(certificado, ASN1Fields.SignatureAlgorithm); }
        public string GetCertVersion() { return ASN1Fields.Get(certificado, ASN1Fields.Version); }
    }
}
