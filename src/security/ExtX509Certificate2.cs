/*
 * Wraps one X509Certificate2, which Import sets and every other member reads, so Import must run
 * first: until then certificado is null. Each call to Import replaces the certificate. The
 * certificate's purposes come from the enhanced key usage extension, or from the key usage
 * extension when the certificate has none. The two qualified checks both go through
 * HasQcStatement, which walks the DER content of the qcStatements extension looking for one
 * statement identifier.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix.security
{
    /// <summary>
    /// A certificate loaded from its DER bytes, with the fields and the qualified-certificate
    /// checks (qcStatements) that the library reads.
    /// </summary>
    public class ExtX509Certificate2
    {
        /// <summary>
        /// The extension OID and the two statement identifiers are compared as dotted strings
        /// against what AsnReader reads.
        /// </summary>
        private const string OidQcStatements = "1.3.6.1.5.5.7.1.3";
        private const string OidQcCompliance = "0.4.0.1862.1.1";
        private const string OidQcSSCD = "0.4.0.1862.1.4";

        private X509Certificate2 certificado;

        public void Import(byte[] raw)
        {
            // Data that is not a readable certificate throws CryptographicException and leaves the
            // previous certificate in place.
            certificado = X509CertificateLoader.LoadCertificate(raw);
        }

        public int Version
        {
            get { return certificado.Version; }
        }

        public string SerialNumber
        {
            get { return certificado.SerialNumber; }
        }

        public string Issuer
        {
            get { return certificado.Issuer; }
        }

        public string Subject
        {
            get { return certificado.Subject; }
        }

        /// <summary>
        /// X509Certificate2 gives NotBefore and NotAfter in local time, not UTC.
        /// </summary>
        public DateTime NotBefore
        {
            get { return certificado.NotBefore; }
        }

        public DateTime NotAfter
        {
            get { return certificado.NotAfter; }
        }

        /// <summary>
        /// The fixed name matches GetCertHashString, which is the certificate's SHA-1 thumbprint
        /// written as 40 hex digits.
        /// </summary>
        public string GetHashAlgorithm()
        {
            return "SHA1";
        }

        public string GetCertHashString()
        {
            return certificado.GetCertHashString();
        }

        /// <summary>
        /// The enhanced key usages' names, else the key usage.
        /// </summary>
        public string GetPurposes()
        {
            return GetPurposes(certificado);
        }

        internal static string GetPurposes(X509Certificate2 cert)
        {
            X509EnhancedKeyUsageExtension eku = cert.Extensions["2.5.29.37"] as X509EnhancedKeyUsageExtension;
            if (eku != null)
            {
                List<string> usos = new List<string>();
                foreach (Oid uso in eku.EnhancedKeyUsages)
                {
                    if (uso.FriendlyName != null)
                    {
                        usos.Add(uso.FriendlyName);
                    }
                    else
                    {
                        usos.Add(uso.Value);
                    }
                }
                return string.Join(", ", usos);
            }
            X509KeyUsageExtension ku = cert.Extensions["2.5.29.15"] as X509KeyUsageExtension;
            if (ku == null)
            {
                return string.Empty;
            }
            // A flags enum's ToString lists the set flags, for example "DigitalSignature,
            // NonRepudiation".
            return ku.KeyUsages.ToString();
        }

        public string GetAlternativeName()
        {
            X509Extension san = certificado.Extensions["2.5.29.17"];
            if (san == null)
            {
                return string.Empty;
            }
            // With false the names come on one line instead of one per line.
            return san.Format(false);
        }

        /// <summary>
        /// 1 when the key is in a secure signature-creation device (QcSSCD), else 0.
        /// </summary>
        public int IsRecognizedHardwareCertificate()
        {
            if (HasQcStatement(certificado, OidQcSSCD))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// 1 for a recognised (qualified) certificate (QcCompliance), else 0.
        /// </summary>
        public int IsRegisterCertificate()
        {
            if (HasQcStatement(certificado, OidQcCompliance))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The extension holds a SEQUENCE of statements, each a SEQUENCE that starts with its OID
        /// and may carry more data. Reading only the OID and discarding the inner reader skips that
        /// data. Malformed content throws AsnContentException to the caller, and anything after the
        /// outer sequence is ignored.
        /// </summary>
        private static bool HasQcStatement(X509Certificate2 cert, string statement)
        {
            X509Extension qc = cert.Extensions[OidQcStatements];
            if (qc == null)
            {
                return false;
            }
            AsnReader statements = new AsnReader(qc.RawData, AsnEncodingRules.DER).ReadSequence();
            while (statements.HasData)
            {
                if (statements.ReadSequence().ReadObjectIdentifier() == statement)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
