/*
 * Decodes a CMS SignedData with SignedCms and keeps four things: the decoded object, the input
 * bytes, whether the content is detached, and the signers in order. It also fills the inherited
 * certificate list from the certificates embedded in the container. Before a decode or after
 * Reset, the getters defined here return -1 for numbers and an empty string for text, and so does
 * a signer or attribute index outside its list. Signer-certificate getters resolve the certificate
 * through SignerCert and hand it, or null, to ASN1Fields helpers. A detached container can be
 * verified again later against a file's bytes, using the stored encoding.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix.security
{
    /// <summary>
    /// Reads a PKCS#7 SignedData: its content, its signers and the certificates it embeds.
    /// </summary>
    public class ASN1PKCS7 : ASN1CertificateList
    {
        /// <summary>
        /// Null until a decode succeeds; most getters here test it to tell "nothing decoded" from
        /// real values.
        /// </summary>
        protected SignedCms signedCms;
        /// <summary>
        /// Kept so that GetVerifyGlobalSignatureWithContent can decode the same container again
        /// into a new SignedCms together with external content.
        /// </summary>
        private byte[] der;
        /// <summary>
        /// Found by reading the raw encoding in EncapsulatesContent, not taken from SignedCms.
        /// </summary>
        private bool detached;
        /// <summary>
        /// Copied from SignerInfos in their order, so every index-based signer getter and Signer
        /// agree on which signer index 0, 1, … means.
        /// </summary>
        private List<SignerInfo> signers;

        /// <summary>
        /// A throw from any step, including the content check after the fields are set, leaves
        /// fields partly filled; ASN1Reader's decode methods then call Reset, so partial state is
        /// cleared.
        /// </summary>
        protected override void Decode(byte[] der)
        {
            SignedCms cms = new SignedCms();
            cms.Decode(der);
            signedCms = cms;
            this.der = der;
            detached = !EncapsulatesContent(der);
            signers = new List<SignerInfo>();
            foreach (SignerInfo signer in cms.SignerInfos)
            {
                signers.Add(signer);
            }
            // These are all certificates carried in the SignedData, which can include certificates
            // that belong to no signer; SignerCert reads each signer's own certificate separately.
            certificados = new List<X509Certificate2>(cms.Certificates);
        }

        /// <summary>
        /// Whether the encapContentInfo of the SignedData holds its eContent.
        /// </summary>
        private static bool EncapsulatesContent(byte[] der)
        {
            // ContentInfo is SEQUENCE { contentType OID, [0] EXPLICIT SignedData }. BER rules also
            // accept indefinite-length encodings.
            AsnReader contentInfo = new AsnReader(der, AsnEncodingRules.BER).ReadSequence();
            contentInfo.ReadObjectIdentifier();
            // The [0] wrapper is constructed, hence the constructed context tag, and the
            // SignedData SEQUENCE is read from inside it.
            AsnReader signedData = contentInfo.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0, true)).ReadSequence();
            signedData.ReadInteger();
            // The SignedData version and the digestAlgorithms SET are skipped unread only to reach
            // encapContentInfo, which comes next.
            signedData.ReadSetOf();
            AsnReader encapContentInfo = signedData.ReadSequence();
            encapContentInfo.ReadObjectIdentifier();
            // Once eContentType has been read, anything left in encapContentInfo can only be the
            // optional [0] eContent, so HasData is true exactly when the content is attached.
            return encapContentInfo.HasData;
        }

        /// <summary>
        /// The detached field is not cleared here. That is harmless only because GetIsDetached
        /// tests signedCms first and GetVerifyGlobalSignatureWithContent tests der first.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            signedCms = null;
            der = null;
            signers = null;
        }

        /// <summary>
        /// The signer at the index, null before a decode or past the list.
        /// </summary>
        private SignerInfo Signer(int index)
        {
            // Covers both "not decoded" (null list) and a bad index, so callers need one null
            // test.
            if (signers == null || index < 0 || index >= signers.Count)
            {
                return null;
            }
            return signers[index];
        }

        /// <summary>
        /// Returns the certificate that SignerInfo matched for this signer, which can itself be
        /// null even for a valid index.
        /// </summary>
        private X509Certificate2 SignerCert(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return null;
            }
            return signer.Certificate;
        }

        /// <summary>
        /// Second-level bounds check: a bad attribute index gives null just like a bad signer
        /// index.
        /// </summary>
        private static CryptographicAttributeObject Attribute(CryptographicAttributeObjectCollection attributes, int index)
        {
            if (index < 0 || index >= attributes.Count)
            {
                return null;
            }
            return attributes[index];
        }

        /// <summary>
        /// Two indexes: the signer, then the attribute within its signed attributes; for example
        /// (0, 2) is the third signed attribute of the first signer.
        /// </summary>
        private CryptographicAttributeObject SignedAttribute(int index, int index2)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return null;
            }
            return Attribute(signer.SignedAttributes, index2);
        }

        private CryptographicAttributeObject UnsignedAttribute(int index, int index2)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return null;
            }
            return Attribute(signer.UnsignedAttributes, index2);
        }

        /// <summary>
        /// A null attribute gives an empty string, so the public getters can chain lookups without
        /// their own null tests.
        /// </summary>
        private static string OID(CryptographicAttributeObject attribute)
        {
            if (attribute == null)
            {
                return string.Empty;
            }
            return attribute.Oid.Value;
        }

        private static string Name(CryptographicAttributeObject attribute)
        {
            if (attribute == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Name(attribute.Oid.Value);
        }

        /// <summary>
        /// The attribute's values: times, content types and digests as such, others as hex.
        /// </summary>
        private static string Value(CryptographicAttributeObject attribute)
        {
            if (attribute == null)
            {
                return string.Empty;
            }
            List<string> values = new List<string>();
            foreach (AsnEncodedData value in attribute.Values)
            {
                // Type tests pick out decoded PKCS#9 values; a value of any other type falls to
                // the last branch and is shown as hex of its raw encoding.
                if (value is Pkcs9SigningTime)
                {
                    values.Add(ASN1Fields.Time(((Pkcs9SigningTime)value).SigningTime));
                }
                else if (value is Pkcs9ContentType)
                {
                    values.Add(((Pkcs9ContentType)value).ContentType.Value);
                }
                else if (value is Pkcs9MessageDigest)
                {
                    values.Add(ASN1Fields.Hex(((Pkcs9MessageDigest)value).MessageDigest));
                }
                else
                {
                    values.Add(ASN1Fields.Hex(value.RawData));
                }
            }
            // A multi-valued attribute with values A and B gives "A; B", and an attribute with no
            // values gives an empty string.
            return string.Join("; ", values);
        }

        /// <summary>
        /// Tri-state: -1 nothing decoded, 1 content absent from the container, 0 content embedded.
        /// </summary>
        public int GetIsDetached()
        {
            if (signedCms == null)
            {
                return -1;
            }
            if (detached)
            {
                return 1;
            }
            return 0;
        }

        public string GetOIDContentType()
        {
            if (signedCms == null)
            {
                return string.Empty;
            }
            return signedCms.ContentInfo.ContentType.Value;
        }

        public string GetNameContentType()
        {
            if (signedCms == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Name(signedCms.ContentInfo.ContentType.Value);
        }

        /// <summary>
        /// -1 means nothing decoded, which is distinct from 0, a container with no signers.
        /// </summary>
        public int GetNumSignersInfo()
        {
            if (signers == null)
            {
                return -1;
            }
            return signers.Count;
        }

        public int GetSignerVersion(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return -1;
            }
            return signer.Version;
        }

        public string GetOIDDigestAlgorithm(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return string.Empty;
            }
            return signer.DigestAlgorithm.Value;
        }

        public string GetNameDigestAlgorithm(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Name(signer.DigestAlgorithm.Value);
        }

        /// <summary>
        /// Despite the name, this reads the signer's signature algorithm.
        /// </summary>
        public string GetOIDDigestEncryptionAlgorithm(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return string.Empty;
            }
            return signer.SignatureAlgorithm.Value;
        }

        public string GetNameDigestEncryptionAlgorithm(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Name(signer.SignatureAlgorithm.Value);
        }

        /// <summary>
        /// The signer's signature value, hex-encoded.
        /// </summary>
        public string GetEncryptedDigest(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return string.Empty;
            }
            return ASN1Fields.Hex(signer.GetSignature());
        }

        /// <summary>
        /// The numeric value of the SubjectIdentifierType enum for how this signer names its
        /// certificate.
        /// </summary>
        public int GetSubjectIdentifierType(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return -1;
            }
            return (int)signer.SignerIdentifier.Type;
        }

        /// <summary>
        /// -1 marks a bad signer index or no decode; 0 is a signer with no signed attributes.
        /// </summary>
        public int GetNumSignedAttributes(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return -1;
            }
            return signer.SignedAttributes.Count;
        }

        public string GetOIDSignedAttribute(int index, int index2)
        {
            return OID(SignedAttribute(index, index2));
        }

        public string GetNameSignedAttribute(int index, int index2)
        {
            return Name(SignedAttribute(index, index2));
        }

        public string GetValueSignedAttribute(int index, int index2)
        {
            return Value(SignedAttribute(index, index2));
        }

        public int GetNumUnSignedAttributes(int index)
        {
            SignerInfo signer = Signer(index);
            if (signer == null)
            {
                return -1;
            }
            return signer.UnsignedAttributes.Count;
        }

        public string GetOIDUnSignedAttribute(int index, int index2)
        {
            return OID(UnsignedAttribute(index, index2));
        }

        public string GetNameUnSignedAttribute(int index, int index2)
        {
            return Name(UnsignedAttribute(index, index2));
        }

        public string GetValueUnSignedAttribute(int index, int index2)
        {
            return Value(UnsignedAttribute(index, index2));
        }

        /// <summary>
        /// 1 when every signature verifies, else 0.
        /// </summary>
        public int GetVerifyGlobalSignature()
        {
            if (signedCms == null)
            {
                return -1;
            }
            try
            {
                signedCms.CheckSignature(true);
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// As GetVerifyGlobalSignature, over the content of the file given when the container is
        /// detached; an attached container is checked against the content it holds.
        /// </summary>
        public int GetVerifyGlobalSignatureWithContent(string path)
        {
            if (der == null)
            {
                return -1;
            }
            if (!detached)
            {
                return GetVerifyGlobalSignature();
            }
            try
            {
                // A separate SignedCms is built, marked detached with the file's bytes as content,
                // then given the stored encoding. The decoded signedCms is left unchanged, and a
                // file that cannot be read also yields 0.
                SignedCms cms = new SignedCms(new ContentInfo(File.ReadAllBytes(path)), true);
                cms.Decode(der);
                cms.CheckSignature(true);
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// This getter and the ones below look up the certificate through SignerCert, so a bad
        /// signer index passes null on to ASN1Fields.
        /// </summary>
        public int ExportSignerCert(int index, int contentType, string password, string path)
        {
            return ASN1Fields.Export(SignerCert(index), contentType, password, path);
        }

        public string GetSignerCertBases(int index)
        {
            return ASN1Fields.Bases(SignerCert(index));
        }

        public string GetSignerCertCN(int index)
        {
            return ASN1Fields.CN(SignerCert(index));
        }

        public string GetSignerCertCRLDistritution(int index)
        {
            return ASN1Fields.CRLDistritution(SignerCert(index));
        }

        /// <summary>
        /// Takes the signer certificate's extension list, then index2 selects within that list.
        /// </summary>
        public int GetSignerCertExtCritical(int index, int index2)
        {
            return ASN1Fields.ExtCritical(ASN1Fields.Extensions(SignerCert(index)), index2);
        }

        public string GetSignerCertExtName(int index, int index2)
        {
            return ASN1Fields.ExtName(ASN1Fields.Extensions(SignerCert(index)), index2);
        }

        public string GetSignerCertExtOID(int index, int index2)
        {
            return ASN1Fields.ExtOID(ASN1Fields.Extensions(SignerCert(index)), index2);
        }

        public string GetSignerCertExtValue(int index, int index2)
        {
            return ASN1Fields.ExtValue(ASN1Fields.Extensions(SignerCert(index)), index2);
        }

        public string GetSignerCertHash(int index)
        {
            return ASN1Fields.Hash(SignerCert(index));
        }

        public string GetSignerCertHashAlgorithm(int index)
        {
            return ASN1Fields.HashAlgorithm(SignerCert(index));
        }

        public string GetSignerCertIssuer(int index)
        {
            return ASN1Fields.Issuer(SignerCert(index));
        }

        public string GetSignerCertNotAfter(int index)
        {
            return ASN1Fields.NotAfter(SignerCert(index));
        }

        public string GetSignerCertNotBefore(int index)
        {
            return ASN1Fields.NotBefore(SignerCert(index));
        }

        public int GetSignerCertNumExts(int index)
        {
            return ASN1Fields.NumExts(SignerCert(index));
        }

        public string GetSignerCertPublicKeyAlgorithm(int index)
        {
            return ASN1Fields.PublicKeyAlgorithm(SignerCert(index));
        }

        public string GetSignerCertPurposes(int index)
        {
            return ASN1Fields.Purposes(SignerCert(index));
        }

        public string GetSignerCertRoute(int index)
        {
            return ASN1Fields.Route(SignerCert(index));
        }

        public string GetSignerCertRSAPublicKey(int index)
        {
            return ASN1Fields.RSAPublicKey(SignerCert(index));
        }

        public string GetSignerCertSerialNumber(int index)
        {
            return ASN1Fields.SerialNumber(SignerCert(index));
        }

        public string GetSignerCertSignature(int index)
        {
            return ASN1Fields.Signature(SignerCert(index));
        }

        public string GetSignerCertSignatureAlgorithm(int index)
        {
            return ASN1Fields.SignatureAlgorithm(SignerCert(index));
        }

        public string GetSignerCertVersion(int index)
        {
            return ASN1Fields.Version(SignerCert(index));
        }
    }
}
