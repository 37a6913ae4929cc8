/*
 * Gives index-based access to a list of X.509 certificates held by a decoded structure, turning
 * each getter into a call on ASN1Fields with the certificate at that index. A subclass fills
 * certificados while decoding and Reset empties it, so before a decode, after a reset or for an
 * index outside the list, every getter gets a null certificate and returns an empty string or -1.
 * The extension getters take a second index into that certificate's extensions.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix.security
{
    /// <summary>
    /// The getters of the certificate list that a PKCS#7 or an OCSP response embeds.
    /// </summary>
    public abstract class ASN1CertificateList : ASN1Reader
    {
        /// <summary>
        /// Null means nothing has been decoded; an empty list means a decode found no certificates,
        /// so GetNumCertificates can tell -1 from 0.
        /// </summary>
        protected List<X509Certificate2> certificados;

        protected override void Reset()
        {
            certificados = null;
        }

        /// <summary>
        /// The one bounds check every getter relies on: any index outside 0..Count-1, negative ones
        /// included, yields null instead of throwing.
        /// </summary>
        private X509Certificate2 Cert(int index)
        {
            if (certificados == null || index < 0 || index >= certificados.Count)
            {
                return null;
            }
            return certificados[index];
        }

        public int GetNumCertificates()
        {
            if (certificados == null)
            {
                return -1;
            }
            return certificados.Count;
        }

        public string GetCertVersion(int index)
        {
            return ASN1Fields.Version(Cert(index));
        }

        public string GetCertSerialNumber(int index)
        {
            return ASN1Fields.SerialNumber(Cert(index));
        }

        public string GetCertSignatureAlgorithm(int index)
        {
            return ASN1Fields.SignatureAlgorithm(Cert(index));
        }

        public string GetCertIssuer(int index)
        {
            return ASN1Fields.Issuer(Cert(index));
        }

        public string GetCertNotBefore(int index)
        {
            return ASN1Fields.NotBefore(Cert(index));
        }

        public string GetCertNotAfter(int index)
        {
            return ASN1Fields.NotAfter(Cert(index));
        }

        public string GetCertCN(int index)
        {
            return ASN1Fields.CN(Cert(index));
        }

        public string GetCertPublicKeyAlgorithm(int index)
        {
            return ASN1Fields.PublicKeyAlgorithm(Cert(index));
        }

        public string GetCertRSAPublicKey(int index)
        {
            return ASN1Fields.RSAPublicKey(Cert(index));
        }

        public string GetCertHashAlgorithm(int index)
        {
            return ASN1Fields.HashAlgorithm(Cert(index));
        }

        public string GetCertHash(int index)
        {
            return ASN1Fields.Hash(Cert(index));
        }

        public string GetCertSignature(int index)
        {
            return ASN1Fields.Signature(Cert(index));
        }

        public string GetCertPurposes(int index)
        {
            return ASN1Fields.Purposes(Cert(index));
        }

        public string GetCertRoute(int index)
        {
            return ASN1Fields.Route(Cert(index));
        }

        public string GetCertCRLDistritution(int index)
        {
            return ASN1Fields.CRLDistritution(Cert(index));
        }

        public string GetCertBases(int index)
        {
            return ASN1Fields.Bases(Cert(index));
        }

        public int GetCertNumExts(int index)
        {
            return ASN1Fields.NumExts(Cert(index));
        }

        /// <summary>
        /// The extension list is rebuilt from the certificate on each call, in the certificate's
        /// own extension order; index2 follows the same bounds rule as index, so either one out of
        /// range gives an empty string.
        /// </summary>
        public string GetCertExtOID(int index, int index2)
        {
            return ASN1Fields.ExtOID(ASN1Fields.Extensions(Cert(index)), index2);
        }

        public string GetCertExtName(int index, int index2)
        {
            return ASN1Fields.ExtName(ASN1Fields.Extensions(Cert(index)), index2);
        }

        /// <summary>
        /// Returns 1 for a critical extension, 0 for a non-critical one, and -1 when either index
        /// misses.
        /// </summary>
        public int GetCertExtCritical(int index, int index2)
        {
            return ASN1Fields.ExtCritical(ASN1Fields.Extensions(Cert(index)), index2);
        }

        public string GetCertExtValue(int index, int index2)
        {
            return ASN1Fields.ExtValue(ASN1Fields.Extensions(Cert(index)), index2);
        }

        /// <summary>
        /// contentType is cast to X509ContentType; a missing certificate makes the export throw
        /// inside ASN1Fields.Export, which turns that into -1.
        /// </summary>
        public int Export(int index, int contentType, string password, string path)
        {
            return ASN1Fields.Export(Cert(index), contentType, password, path);
        }

        /// <summary>
        /// Returns -1 when the index misses; otherwise the answer comes from ExtX509Certificate2.
        /// </summary>
        public int IsRecognizedHardwareCertificate(int index)
        {
            return ASN1Fields.IsRecognizedHardwareCertificate(Cert(index));
        }
    }
}
