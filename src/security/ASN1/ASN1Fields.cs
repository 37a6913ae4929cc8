/*
 * Holds the helpers the ASN.1 readers share: turning an input file into DER, formatting bytes,
 * times and OIDs, and reading each certificate field a reader exposes. The certificate getters
 * accept a null certificate and answer an empty string or -1 for it, so readers can pass whatever
 * their lookup gives without checking. Extension lists are plain List<X509Extension> built either
 * from a certificate's collection or from a DER SEQUENCE OF Extension, and the Ext getters index
 * into either kind through one shared bounds check. Several getters parse DER themselves with
 * AsnReader where X509Certificate2 offers no property.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace com.renterix.security
{
    /// <summary>
    /// What the ASN.1 readers share: their input, the formats of their values, and the getters of
    /// a certificate and of an extension list. A missing certificate or index gives "" or -1.
    /// </summary>
    internal static class ASN1Fields
    {
        /// <summary>
        /// The DER bytes of a file holding DER, Base64 or PEM.
        /// </summary>
        internal static byte[] ReadInput(byte[] file)
        {
            // Latin1 maps each byte to exactly one char, so positions found in the text are
            // positions in the file and binary DER survives the round trip.
            string text = Encoding.Latin1.GetString(file);
            int begin = text.IndexOf("-----BEGIN", StringComparison.Ordinal);
            if (begin >= 0)
            {
                // The Base64 starts after the newline that ends the BEGIN line and stops at the
                // END line; Convert.FromBase64String skips the line breaks inside it. For
                // "-----BEGIN CERTIFICATE-----\nMIIB...\n-----END CERTIFICATE-----" the text
                // decoded is "MIIB...\n".
                int start = text.IndexOf('\n', begin) + 1;
                int end = text.IndexOf("-----END", start, StringComparison.Ordinal);
                return Convert.FromBase64String(text.Substring(start, end - start));
            }
            // Without a PEM header the whole file is tried as Base64; when it is not Base64 text,
            // the bytes are taken as DER unchanged.
            try
            {
                return Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                return file;
            }
        }

        internal static string Hex(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // Upper-case hex with no separators: the bytes 0A FF give "0AFF".
            return Convert.ToHexString(data);
        }

        internal static string Time(DateTime time)
        {
            // Times are shown in UTC with a literal Z and in the invariant culture, so the text
            // does not depend on the machine's time zone or locale; a value already marked UTC is
            // not shifted again.
            return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        internal static string Name(string oid)
        {
            // Oid resolves a friendly name for OIDs the platform knows; for any other OID it is
            // null, and the caller gets an empty string.
            string name = new Oid(oid).FriendlyName;
            if (name == null)
            {
                return string.Empty;
            }
            return name;
        }

        /// <summary>
        /// Copies the collection into a list so certificate extensions can be read with the same
        /// index getters as parsed ones.
        /// </summary>
        internal static List<X509Extension> Extensions(X509ExtensionCollection extensions)
        {
            List<X509Extension> lista = new List<X509Extension>();
            foreach (X509Extension extension in extensions)
            {
                lista.Add(extension);
            }
            return lista;
        }

        /// <summary>
        /// Reads Extensions ::= SEQUENCE OF Extension.
        /// </summary>
        internal static List<X509Extension> Extensions(AsnReader reader)
        {
            List<X509Extension> lista = new List<X509Extension>();
            AsnReader extensions = reader.ReadSequence();
            while (extensions.HasData)
            {
                AsnReader extension = extensions.ReadSequence();
                string oid = extension.ReadObjectIdentifier();
                bool critical = false;
                // critical has DEFAULT FALSE, so DER leaves it out unless it is true; its presence
                // is detected by peeking for a BOOLEAN before the OCTET STRING.
                if (extension.PeekTag().HasSameClassAndValue(Asn1Tag.Boolean))
                {
                    critical = extension.ReadBoolean();
                }
                // The stored value is the extnValue contents, which is the DER of the extension
                // itself.
                lista.Add(new X509Extension(oid, extension.ReadOctetString(), critical));
            }
            return lista;
        }

        /// <summary>
        /// The extension at the index, null before a decode or past the list.
        /// </summary>
        internal static X509Extension Extension(List<X509Extension> extensions, int index)
        {
            // Shared bounds check for both kinds of list; a null list stands for nothing decoded.
            if (extensions == null || index < 0 || index >= extensions.Count)
            {
                return null;
            }
            return extensions[index];
        }

        internal static string ExtOID(List<X509Extension> extensions, int index)
        {
            X509Extension extension = Extension(extensions, index);
            if (extension == null)
            {
                return string.Empty;
            }
            return extension.Oid.Value;
        }

        internal static string ExtName(List<X509Extension> extensions, int index)
        {
            X509Extension extension = Extension(extensions, index);
            if (extension == null)
            {
                return string.Empty;
            }
            return Name(extension.Oid.Value);
        }

        /// <summary>
        /// 1 for critical, 0 for not critical, -1 when there is no such extension.
        /// </summary>
        internal static int ExtCritical(List<X509Extension> extensions, int index)
        {
            X509Extension extension = Extension(extensions, index);
            if (extension == null)
            {
                return -1;
            }
            if (extension.Critical)
            {
                return 1;
            }
            return 0;
        }

        internal static string ExtValue(List<X509Extension> extensions, int index)
        {
            X509Extension extension = Extension(extensions, index);
            if (extension == null)
            {
                return string.Empty;
            }
            // Format(false) renders the value as a single line of text, as the platform describes
            // that extension type.
            return extension.Format(false);
        }

        internal static string Version(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return cert.Version.ToString();
        }

        internal static string SerialNumber(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return cert.SerialNumber;
        }

        internal static string SignatureAlgorithm(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return Name(cert.SignatureAlgorithm.Value);
        }

        internal static string Issuer(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return cert.Issuer;
        }

        internal static string NotBefore(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return Time(cert.NotBefore);
        }

        internal static string NotAfter(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return Time(cert.NotAfter);
        }

        internal static string CN(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return cert.GetNameInfo(X509NameType.SimpleName, false);
        }

        internal static string PublicKeyAlgorithm(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return Name(cert.PublicKey.Oid.Value);
        }

        internal static string RSAPublicKey(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            // EncodedKeyValue holds the subjectPublicKey contents; for an RSA key that is the DER
            // of the modulus and exponent, returned here as hex.
            return Hex(cert.PublicKey.EncodedKeyValue.RawData);
        }

        internal static string HashAlgorithm(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            // The value Hash returns is the thumbprint, which .NET computes with SHA-1, so the
            // name is fixed.
            return "SHA1";
        }

        internal static string Hash(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return cert.Thumbprint;
        }

        internal static string Purposes(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return ExtX509Certificate2.GetPurposes(cert);
        }

        internal static string Signature(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            // Certificate ::= SEQUENCE { tbsCertificate, signatureAlgorithm, signatureValue BIT
            // STRING }; the two values skipped are the first two, so the bit string read next is
            // the signature.
            AsnReader certificate = new AsnReader(cert.RawData, AsnEncodingRules.DER).ReadSequence();
            certificate.ReadEncodedValue();
            certificate.ReadEncodedValue();
            int unused;
            // The count of unused bits is dropped, and only the signature bytes are returned, as
            // hex.
            return Hex(certificate.ReadBitString(out unused));
        }

        /// <summary>
        /// The subjects of the certification path, from the certificate up.
        /// </summary>
        internal static string Route(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            using (X509Chain chain = new X509Chain())
            {
                // Revocation is not checked, so building the path needs no CRL or OCSP fetch; the
                // list holds whatever elements the chain reached, whether or not Build judged the
                // path valid.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(cert);
                List<string> subjects = new List<string>();
                foreach (X509ChainElement element in chain.ChainElements)
                {
                    subjects.Add(element.Certificate.Subject);
                }
                return string.Join("; ", subjects);
            }
        }

        /// <summary>
        /// The URLs of the CRL distribution points.
        /// </summary>
        internal static string CRLDistritution(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            X509Extension extension = cert.Extensions["2.5.29.31"];
            if (extension == null)
            {
                return string.Empty;
            }
            List<string> urls = new List<string>();
            // The extension value is CRLDistributionPoints ::= SEQUENCE OF DistributionPoint. Each
            // point's optional distributionPoint is tagged [0], and inside it the fullName choice
            // is again [0] and holds GeneralNames.
            AsnReader points = new AsnReader(extension.RawData, AsnEncodingRules.DER).ReadSequence();
            while (points.HasData)
            {
                AsnReader point = points.ReadSequence();
                if (point.HasData && point.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
                {
                    AsnReader name = point.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true));
                    // A nameRelativeToCRLIssuer, tagged [1], gives no URL and is passed over, as
                    // is a point with no distributionPoint.
                    if (name.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
                    {
                        AsnReader fullName = name.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true));
                        while (fullName.HasData)
                        {
                            Asn1Tag tag = fullName.PeekTag();
                            // Only uniformResourceIdentifier, an IA5String tagged [6], is kept,
                            // and other GeneralName kinds are skipped: a point listing one URI and
                            // one directory name adds just the URI.
                            if (tag.HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 6)))
                            {
                                urls.Add(fullName.ReadCharacterString(UniversalTagNumber.IA5String, tag));
                            }
                            else
                            {
                                fullName.ReadEncodedValue();
                            }
                        }
                    }
                }
            }
            return string.Join("; ", urls);
        }

        /// <summary>
        /// The basic constraints: CA as 1/0, and the path length when it is limited.
        /// </summary>
        internal static string Bases(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            // The as cast gives null when the extension is missing, and the certificate then has
            // no basic constraints to report.
            X509BasicConstraintsExtension bases = cert.Extensions["2.5.29.19"] as X509BasicConstraintsExtension;
            if (bases == null)
            {
                return string.Empty;
            }
            // A CA certificate with a path length of 0 gives "CA=1, PathLength=0"; a non-CA
            // certificate with no limit gives "CA=0".
            string texto = "CA=0";
            if (bases.CertificateAuthority)
            {
                texto = "CA=1";
            }
            if (bases.HasPathLengthConstraint)
            {
                texto = texto + ", PathLength=" + bases.PathLengthConstraint;
            }
            return texto;
        }

        internal static int NumExts(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return -1;
            }
            return cert.Extensions.Count;
        }

        internal static List<X509Extension> Extensions(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return null;
            }
            // A null certificate gives a null list, which the Ext getters treat as out of range.
            return Extensions(cert.Extensions);
        }

        /// <summary>
        /// Writes the certificate as the X509ContentType given: 1 done, -1 failed.
        /// </summary>
        internal static int Export(X509Certificate2 cert, int contentType, string password, string path)
        {
            // A null certificate, a content type the platform cannot export or a failed write all
            // throw, and every exception becomes -1.
            try
            {
                File.WriteAllBytes(path, cert.Export((X509ContentType)contentType, password));
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        internal static int IsRecognizedHardwareCertificate(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return -1;
            }
            ExtX509Certificate2 extendido = new ExtX509Certificate2();
            // The certificate is re-imported from its DER into an ExtX509Certificate2, whose check
            // gives the answer.
            extendido.Import(cert.RawData);
            return extendido.IsRecognizedHardwareCertificate();
        }
    }
}
