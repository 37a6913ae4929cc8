/*
 * Decodes an RFC 3161 timestamp token twice: Rfc3161TimestampToken.TryDecode validates it and
 * exposes its TSTInfo, then ASN1PKCS7's Decode fills the CMS state. Because of that second step,
 * the signer, certificate and verification getters also work on tokens. The TSTInfo getters read
 * info and return -1 or an empty string before a decode. Extensions are copied into a list so that
 * ASN1Fields can address them by index.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix.security
{
    /// <summary>
    /// Reads an RFC 3161 timestamp token: the PKCS#7 container and its TSTInfo.
    /// </summary>
    public class ASN1TimeStampToken : ASN1PKCS7
    {
        private Rfc3161TimestampTokenInfo info;
        private List<X509Extension> extensiones;

        protected override void Decode(byte[] der)
        {
            Rfc3161TimestampToken token;
            int leidos;
            // A token followed by extra bytes is rejected because fewer bytes were read than
            // given. The bare exception only signals failure, which ASN1Reader turns into -1.
            if (!Rfc3161TimestampToken.TryDecode(der, out token, out leidos) || leidos != der.Length)
            {
                throw new CryptographicException();
            }
            base.Decode(der);
            info = token.TokenInfo;
            // An empty list, not null, when there are no extensions, so GetNumExts gives 0 after a
            // decode and -1 only before one.
            extensiones = new List<X509Extension>();
            if (info.HasExtensions)
            {
                extensiones = ASN1Fields.Extensions(info.GetExtensions());
            }
        }

        protected override void Reset()
        {
            base.Reset();
            info = null;
            extensiones = null;
        }

        /// <summary>
        /// The token's identifier is the eContentType of its SignedData, read through the inherited
        /// getter.
        /// </summary>
        public string GetOIDIdentifier()
        {
            return GetOIDContentType();
        }

        public string GetOIDNameIdentifier()
        {
            return GetNameContentType();
        }

        public int GetVersion()
        {
            if (info == null)
            {
                return -1;
            }
            return info.Version;
        }

        public string GetPolicy()
        {
            if (info == null)
            {
                return string.Empty;
            }
            return info.PolicyId.Value;
        }

        public string GethashAlgorithm()
        {
            if (info == null)
            {
                return string.Empty;
            }
            // The algorithm name is returned in upper case.
            return ASN1Fields.Name(info.HashAlgorithmId.Value).ToUpperInvariant();
        }

        public string GethashedMessage()
        {
            if (info == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Hex(info.GetMessageHash().ToArray());
        }

        public string GetSerialNumber()
        {
            if (info == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Hex(info.GetSerialNumber().ToArray());
        }

        public string GetGenTime()
        {
            if (info == null)
            {
                return string.Empty;
            }
            // UtcDateTime converts the parsed time to UTC before formatting.
            return ASN1Fields.Time(info.Timestamp.UtcDateTime);
        }

        /// <summary>
        /// The accuracy in microseconds, "" when the token gives none.
        /// </summary>
        public string GetAccuracy()
        {
            if (info == null)
            {
                return string.Empty;
            }
            if (!info.AccuracyInMicroseconds.HasValue)
            {
                return string.Empty;
            }
            // The accuracy as a decimal string; for example, 1 second plus 500 milliseconds gives
            // "1500000".
            return info.AccuracyInMicroseconds.Value.ToString();
        }

        /// <summary>
        /// Tri-state: -1 nothing decoded, 1 ordering true, 0 false.
        /// </summary>
        public int GetOrdering()
        {
            if (info == null)
            {
                return -1;
            }
            if (info.IsOrdering)
            {
                return 1;
            }
            return 0;
        }

        public string GetNonce()
        {
            if (info == null)
            {
                return string.Empty;
            }
            ReadOnlyMemory<byte>? nonce = info.GetNonce();
            if (!nonce.HasValue)
            {
                return string.Empty;
            }
            return ASN1Fields.Hex(nonce.Value.ToArray());
        }

        /// <summary>
        /// The TSA's name: a directory name as text, any other form as hex.
        /// </summary>
        public string GetGeneralName()
        {
            if (info == null)
            {
                return string.Empty;
            }
            ReadOnlyMemory<byte>? name = info.GetTimestampAuthorityName();
            if (!name.HasValue)
            {
                return string.Empty;
            }
            AsnReader reader = new AsnReader(name.Value, AsnEncodingRules.DER);
            // GeneralName is a CHOICE; directoryName is [4] EXPLICIT Name, so its tag is
            // constructed.
            if (reader.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 4)))
            {
                AsnReader directoryName = reader.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 4, true));
                // The inner Name encoding is rendered by X500DistinguishedName.
                return new X500DistinguishedName(directoryName.ReadEncodedValue().ToArray()).Name;
            }
            // Any other choice is shown as hex of the whole GeneralName encoding, tag included.
            return ASN1Fields.Hex(name.Value.ToArray());
        }

        public int GetNumExts()
        {
            if (extensiones == null)
            {
                return -1;
            }
            return extensiones.Count;
        }

        /// <summary>
        /// Before a decode, extensiones is null and is passed to ASN1Fields as it is.
        /// </summary>
        public string GetExtOID(int index)
        {
            return ASN1Fields.ExtOID(extensiones, index);
        }

        public string GetExtName(int index)
        {
            return ASN1Fields.ExtName(extensiones, index);
        }

        public int GetExtCritical(int index)
        {
            return ASN1Fields.ExtCritical(extensiones, index);
        }

        public string GetExtValue(int index)
        {
            return ASN1Fields.ExtValue(extensiones, index);
        }
    }
}
