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
            if (!Rfc3161TimestampToken.TryDecode(der, out token, out leidos) || leidos != der.Length)
            {
                throw new CryptographicException();
            }
            base.Decode(der);
            info = token.TokenInfo;
            extensiones = info.HasExtensions ? ASN1Fields.Extensions(info.GetExtensions()) : new List<X509Extension>();
        }

        protected override void Reset()
        {
            base.Reset();
            info = null;
            extensiones = null;
        }

        private string Get(Func<Rfc3161TimestampTokenInfo, string> getter)
        {
            return info == null ? string.Empty : getter(info);
        }

        public string GetOIDIdentifier() { return GetOIDContentType(); }
        public string GetOIDNameIdentifier() { return GetNameContentType(); }
        public int GetVersion() { return info == null ? -1 : info.Version; }
        public string GetPolicy() { return Get(i => i.PolicyId.Value); }
        public string GethashAlgorithm() { return Get(i => ASN1Fields.Name(i.HashAlgorithmId.Value).ToUpperInvariant()); }
        public string GethashedMessage() { return Get(i => ASN1Fields.Hex(i.GetMessageHash().ToArray())); }
        public string GetSerialNumber() { return Get(i => ASN1Fields.Hex(i.GetSerialNumber().ToArray())); }
        public string GetGenTime() { return Get(i => ASN1Fields.Time(i.Timestamp.UtcDateTime)); }

        /// <summary>
        /// The accuracy in microseconds, "" when the token gives none.
        /// </summary>
        public string GetAccuracy() { return Get(i => i.AccuracyInMicroseconds.HasValue ? i.AccuracyInMicroseconds.ToString() : string.Empty); }
        public int GetOrdering() { return info == null ? -1 : (info.IsOrdering ? 1 : 0); }
        public string GetNonce() { return Get(i => i.GetNonce().HasValue ? ASN1Fields.Hex(i.GetNonce().Value.ToArray()) : string.Empty); }

        /// <summary>
        /// The TSA's name: a directory name as text, any other form as hex.
        /// </summary>
        public string GetGeneralName()
        {
            return Get(i =>
            {
                ReadOnlyMemory<byte>? name = i.GetTimestampAuthorityName();
                if (!name.HasValue)
                {
                    return string.Empty;
                }
                AsnReader reader = new AsnReader(name.Value, AsnEncodingRules.DER);
                if (reader.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 4)))
                {
                    AsnReader directoryName = reader.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 4, true));
                    return new X500DistinguishedName(directoryName.ReadEncodedValue().ToArray()).Name;
                }
                return ASN1Fields.Hex(name.Value.ToArray());
            });
        }

        public int GetNumExts() { return extensiones == null ? -1 : extensiones.Count; }
        public string GetExtOID(int index) { return ASN1Fields.ExtOID(extensiones, index); }
        public string GetExtName(int index) { return ASN1Fields.ExtName(extensiones, index); }
        public int GetExtCritical(int index) { return ASN1Fields.ExtCritical(extensiones, index); }
        public string GetExtValue(int index) { return ASN1Fields.ExtValue(extensiones, index); }
    }
}
