/*
 * Decodes a DER or BER OCSP response and keeps its parts as plain fields that the getters return:
 * the response status, and from the basic response its version, responder, production time, single
 * responses, extensions, signature algorithm, signature and embedded certificates. Decode walks
 * the outer OCSPResponse and hands the inner BasicOCSPResponse to ReadBasicResponse, which calls
 * ReadSingleResponse once per entry. Reset returns every field to its empty state, so with nothing
 * decoded the counts and ints give -1 and the strings give empty text. The certificate list lives
 * in the base class and is read through its getters.
 */
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace com.renterix.security
{
    /// <summary>
    /// Reads an OCSPResponse: its status, the basic response's data, signature and certificates.
    /// </summary>
    public class ASN1OCSPResponse : ASN1CertificateList
    {
        /// <summary>
        /// Constructed context tags for the EXPLICIT [0] and [1] wrappers; peeks compare only class
        /// and number, so they also match primitive tags.
        /// </summary>
        private static readonly Asn1Tag Context0 = new Asn1Tag(TagClass.ContextSpecific, 0, true);
        private static readonly Asn1Tag Context1 = new Asn1Tag(TagClass.ContextSpecific, 1, true);

        /// <summary>
        /// One SingleResponse. The responder ID's name attributes are kept as extensions (OID and
        /// value, never critical), so that they share the extension getters.
        /// </summary>
        private class Respuesta
        {
            public string HashAlgorithm;
            public string IssuerNameHash;
            public string SerialNumber;
            /// <summary>
            /// The CertStatus choice number: 0 good, 1 revoked, 2 unknown.
            /// </summary>
            public int Status;
            public string RevTime = string.Empty;
            /// <summary>
            /// Stays -1 unless a revoked entry carries a reason.
            /// </summary>
            public int RevReason = -1;
            public string ThisUpdate;
            /// <summary>
            /// Stays empty unless nextUpdate is present.
            /// </summary>
            public string NextUpdate = string.Empty;
        }

        private int status = -1;
        private int version = -1;
        private string responseType;
        private string producedAt;
        private string signatureAlgorithm;
        private string signature;
        private List<X509Extension> responderID;
        private List<X509Extension> extensiones;
        private List<Respuesta> respuestas;

        protected override void Decode(byte[] der)
        {
            // OCSPResponse ::= SEQUENCE { responseStatus ENUMERATED, responseBytes [0] EXPLICIT
            // OPTIONAL }; any data after that SEQUENCE makes the decode throw.
            AsnReader top = new AsnReader(der, AsnEncodingRules.BER);
            AsnReader response = top.ReadSequence();
            top.ThrowIfNotEmpty();
            // The first content byte is taken as the status, which is the whole value for the
            // small status numbers a response uses: successful encodes as 0 and tryLater as 3.
            int estado = response.ReadEnumeratedBytes().Span[0];
            // Only a response that carries responseBytes has anything beyond the status; a status
            // such as tryLater has no other fields to read.
            if (response.HasData)
            {
                AsnReader bytes = response.ReadSequence(Context0).ReadSequence();
                responseType = bytes.ReadObjectIdentifier();
                ReadBasicResponse(bytes.ReadOctetString());
            }
            response.ThrowIfNotEmpty();
            // The status is stored only after the whole structure has been read, so a decode that
            // throws midway leaves it unchanged.
            status = estado;
        }

        private void ReadBasicResponse(byte[] der)
        {
            // BasicOCSPResponse ::= SEQUENCE { tbsResponseData, signatureAlgorithm, signature BIT
            // STRING, certs [0] EXPLICIT OPTIONAL }.
            AsnReader basic = new AsnReader(der, AsnEncodingRules.BER).ReadSequence();
            AsnReader data = basic.ReadSequence();
            // Version v1 is encoded as 0 and may be left out, so an absent field means 1 and an
            // encoded n means n+1: an encoded 0 gives 1.
            version = 1;
            if (data.PeekTag().HasSameClassAndValue(Context0))
            {
                version = (int)data.ReadSequence(Context0).ReadInteger() + 1;
            }
            responderID = new List<X509Extension>();
            // ResponderID is a choice: byName, tagged [1], holds a Name; byKey, tagged [2], holds
            // an OCTET STRING key hash.
            if (data.PeekTag().HasSameClassAndValue(Context1))
            {
                X500DistinguishedName name = new X500DistinguishedName(data.ReadSequence(Context1).ReadEncodedValue().ToArray());
                foreach (X500RelativeDistinguishedName rdn in name.EnumerateRelativeDistinguishedNames(false))
                {
                    // Each relative name becomes one entry holding the attribute OID and its value
                    // as UTF-8 bytes, which GetExtValueResponderID reads back as text.
                    responderID.Add(new X509Extension(rdn.GetSingleElementType(), Encoding.UTF8.GetBytes(rdn.GetSingleElementValue()), false));
                }
            }
            else
            {
                byte[] keyHash = data.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 2, true)).ReadOctetString();
                // A key hash is stored as its hex text under a fixed OID, so it is read through
                // the same getters as a name.
                responderID.Add(new X509Extension("1.3.6.1.5.5.7.48.1", Encoding.UTF8.GetBytes(ASN1Fields.Hex(keyHash)), false));
            }
            producedAt = ASN1Fields.Time(data.ReadGeneralizedTime().UtcDateTime);
            respuestas = new List<Respuesta>();
            AsnReader responses = data.ReadSequence();
            while (responses.HasData)
            {
                respuestas.Add(ReadSingleResponse(responses.ReadSequence()));
            }
            // An empty list rather than null when the response has no extensions, so GetNumExts
            // gives 0 after any decode that gets this far.
            extensiones = new List<X509Extension>();
            if (data.HasData)
            {
                extensiones = ASN1Fields.Extensions(data.ReadSequence(Context1));
            }

            // Only the algorithm's OID is kept; its parameters are not read.
            signatureAlgorithm = basic.ReadSequence().ReadObjectIdentifier();
            int unused;
            signature = ASN1Fields.Hex(basic.ReadBitString(out unused));
            // Starts empty so that GetNumCertificates answers 0 when the responder embeds no
            // certificates.
            certificados = new List<X509Certificate2>();
            if (basic.HasData)
            {
                AsnReader certs = basic.ReadSequence(Context0).ReadSequence();
                while (certs.HasData)
                {
                    certificados.Add(X509CertificateLoader.LoadCertificate(certs.ReadEncodedValue().ToArray()));
                }
            }
        }

        private static Respuesta ReadSingleResponse(AsnReader single)
        {
            Respuesta respuesta = new Respuesta();
            // CertID ::= SEQUENCE { hashAlgorithm, issuerNameHash, issuerKeyHash, serialNumber };
            // the key hash is read and dropped.
            AsnReader certID = single.ReadSequence();
            // Friendly names are upper-cased, so an OID the platform names sha1 reads as "SHA1";
            // an unnamed OID gives an empty string.
            respuesta.HashAlgorithm = ASN1Fields.Name(certID.ReadSequence().ReadObjectIdentifier()).ToUpperInvariant();
            respuesta.IssuerNameHash = ASN1Fields.Hex(certID.ReadOctetString());
            certID.ReadOctetString();
            // The serial number keeps its encoded bytes, sign byte included: the bytes 00 8F give
            // "008F".
            respuesta.SerialNumber = ASN1Fields.Hex(certID.ReadIntegerBytes().ToArray());
            Asn1Tag tag = single.PeekTag();
            // The status is the number of the choice's tag: [0] good, [1] revoked, [2] unknown.
            respuesta.Status = tag.TagValue;
            if (tag.TagValue == 1)
            {
                AsnReader revoked = single.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 1, true));
                respuesta.RevTime = ASN1Fields.Time(revoked.ReadGeneralizedTime().UtcDateTime);
                if (revoked.HasData)
                {
                    respuesta.RevReason = (int)revoked.ReadSequence(Context0).ReadEnumeratedValue<X509RevocationReason>();
                }
            }
            else
            {
                // Good and unknown carry nothing that is kept, so their whole value is skipped.
                single.ReadEncodedValue();
            }
            respuesta.ThisUpdate = ASN1Fields.Time(single.ReadGeneralizedTime().UtcDateTime);
            // nextUpdate is an optional [0]; when the next element is something else or there is
            // none, NextUpdate stays empty.
            if (single.HasData && single.PeekTag().HasSameClassAndValue(Context0))
            {
                respuesta.NextUpdate = ASN1Fields.Time(single.ReadSequence(Context0).ReadGeneralizedTime().UtcDateTime);
            }
            return respuesta;
        }

        protected override void Reset()
        {
            // base.Reset clears the certificate list as well.
            base.Reset();
            status = -1;
            version = -1;
            responseType = null;
            producedAt = null;
            signatureAlgorithm = null;
            signature = null;
            responderID = null;
            extensiones = null;
            respuestas = null;
        }

        /// <summary>
        /// The single response at the index, null before a decode or past the list.
        /// </summary>
        private Respuesta Resp(int index)
        {
            if (respuestas == null || index < 0 || index >= respuestas.Count)
            {
                return null;
            }
            return respuestas[index];
        }

        public int GetStatus()
        {
            return status;
        }

        public string GetOIDIdentifier()
        {
            if (responseType == null)
            {
                return string.Empty;
            }
            return responseType;
        }

        public string GetOIDNameIdentifier()
        {
            if (responseType == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Name(responseType);
        }

        public int GetVersion()
        {
            return version;
        }

        public int GetNumExtsResponderID()
        {
            if (responderID == null)
            {
                return -1;
            }
            return responderID.Count;
        }

        public string GetExtOIDResponderID(int index)
        {
            return ASN1Fields.ExtOID(responderID, index);
        }

        public string GetExtNameResponderID(int index)
        {
            return ASN1Fields.ExtName(responderID, index);
        }

        public int GetExtCriticalResponderID(int index)
        {
            return ASN1Fields.ExtCritical(responderID, index);
        }

        /// <summary>
        /// The value of a name attribute; a responder key hash as hex.
        /// </summary>
        public string GetExtValueResponderID(int index)
        {
            // Responder entries hold text as UTF-8 bytes rather than DER, so they are decoded
            // directly instead of through Format as other extension values are.
            X509Extension entry = ASN1Fields.Extension(responderID, index);
            if (entry == null)
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(entry.RawData);
        }

        public string GetProducedAt()
        {
            if (producedAt == null)
            {
                return string.Empty;
            }
            return producedAt;
        }

        public int GetNumResponses()
        {
            if (respuestas == null)
            {
                return -1;
            }
            return respuestas.Count;
        }

        public string GetRespCertIDHashAlgorithm(int index)
        {
            Respuesta respuesta = Resp(index);
            if (respuesta == null)
            {
                return string.Empty;
            }
            return respuesta.HashAlgorithm;
        }

        public string GetRespCertIDIssuerNameHash(int index)
        {
            Respuesta respuesta = Resp(index);
            if (respuesta == null)
            {
                return string.Empty;
            }
            return respuesta.IssuerNameHash;
        }

        public string GetRespCertIDSerialNumber(int index)
        {
            Respuesta respuesta = Resp(index);
            if (respuesta == null)
            {
                return string.Empty;
            }
            return respuesta.SerialNumber;
        }

        public int GetRespCertStatus(int index)
        {
            Respuesta respuesta = Resp(index);
            if (respuesta == null)
            {
                return -1;
            }
            return respuesta.Status;
        }

        public string GetRespCertStatusRevTime(int index)
        {
            Respuesta respuesta = Resp(index);
            if (respuesta == null)
            {
                return string.Empty;
            }
            return respuesta.RevTime;
        }

        public int GetRespCertStatusRevReason(int index)
        {
            Respuesta respuesta = Resp(index);
            if (respuesta == null)
            {
                return -1;
            }
            return respuesta.RevReason;
        }

        public string GetRespCertThisUpdate(int index)
        {
            Respuesta respuesta = Resp(index);
            if (respuesta == null)
            {
                return string.Empty;
            }
            return respuesta.ThisUpdate;
        }

        public string GetRespCertNextUpdate(int index)
        {
            Respuesta respuesta = Resp(index);
            if (respuesta == null)
            {
                return string.Empty;
            }
            return respuesta.NextUpdate;
        }

        public int GetNumExts()
        {
            if (extensiones == null)
            {
                return -1;
            }
            return extensiones.Count;
        }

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

        public string GetSignRespHashOID()
        {
            if (signatureAlgorithm == null)
            {
                return string.Empty;
            }
            return signatureAlgorithm;
        }

        public string GetSignRespHashName()
        {
            if (signatureAlgorithm == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Name(signatureAlgorithm);
        }

        public string GetSignatureResponse()
        {
            if (signature == null)
            {
                return string.Empty;
            }
            return signature;
        }
    }
}
