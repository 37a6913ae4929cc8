using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix.security
{
    /// <summary>
    /// The getters of the certificate list that a PKCS#7 or an OCSP response embeds.
    /// </summary>
    public abstract class ASN1CertificateList : ASN1Reader
    {
        protected List<X509Certificate2> certificados;

        protected override void Reset()
        {
            certificados = null;
        }

        private X509Certificate2 Cert(int index)
        {
            return ASN1Fields.At(certificados, index);
        }

        public int GetNumCertificates() { return certificados == null ? -1 : certificados.Count; }
        public string GetCertVersion(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.Version); }
        public string GetCertSerialNumber(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.SerialNumber); }
        public string GetCertSignatureAlgorithm(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.SignatureAlgorithm); }
        public string GetCertIssuer(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.Issuer); }
        public string GetCertNotBefore(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.NotBefore); }
        public string GetCertNotAfter(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.NotAfter); }
        public string GetCertCN(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.CN); }
        public string GetCertPublicKeyAlgorithm(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.PublicKeyAlgorithm); }
        public string GetCertRSAPublicKey(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.RSAPublicKey); }
        public string GetCertHashAlgorithm(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.HashAlgorithm); }
        public string GetCertHash(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.Hash); }
        public string GetCertSignature(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.Signature); }
        public string GetCertPurposes(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.Purposes); }
        public string GetCertRoute(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.Route); }
        public string GetCertCRLDistritution(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.CRLDistritution); }
        public string GetCertBases(int index) { return ASN1Fields.Get(Cert(index), ASN1Fields.Bases); }
        public int GetCertNumExts(int index) { return ASN1Fields.NumExts(Cert(index)); }
        public string GetCertExtOID(int index, int index2) { return ASN1Fields.ExtOID(ASN1Fields.Extensions(Cert(index)), index2); }
        public string GetCertExtName(int index, int index2) { return ASN1Fields.ExtName(ASN1Fields.Extensions(Cert(index)), index2); }
        public int GetCertExtCritical(int index, int index2) { return ASN1Fields.ExtCritical(ASN1Fields.Extensions(Cert(index)), index2); }
        public string GetCertExtValue(int index, int index2) { return ASN1Fields.ExtValue(ASN1Fields.Extensions(Cert(index)), index2); }
        public int Export(int index, int contentType, string password, string path) { return ASN1Fields.Export(Cert(index), contentType, password, path); }
        public int IsRecognizedHardwareCertificate(int index) { return ASN1Fields.IsRecognizedHardwareCertificate(Cert(index)); }
    }
}
