/*
 * Decodes a DER RFC 3161 timestamp token and keeps only its message imprint: the hash algorithm's
 * name and the hashed bytes from the TSTInfo.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace com.renterix.security
{
    /// <summary>
    /// A decoded RFC 3161 timestamp token and its message imprint.
    /// </summary>
    public class TimeStampToken
    {
        public MessageImprint MessageImprint;

        public TimeStampToken(byte[] der)
        {
            Rfc3161TimestampToken token;
            int leidos;
            if (!Rfc3161TimestampToken.TryDecode(der, out token, out leidos))
            {
                // Any input that TryDecode rejects is reported as a CryptographicException with no
                // message.
                throw new CryptographicException();
            }
            MessageImprint = new MessageImprint(token.TokenInfo.HashAlgorithmId, token.TokenInfo.GetMessageHash().ToArray());
        }
    }

    public class MessageImprint
    {
        /// <summary>
        /// The hash algorithm's name, e.g. "SHA1".
        /// </summary>
        public string HashAlgorithm;
        public byte[] BinaryHashedMessage;

        public MessageImprint(Oid algorithm, byte[] hash)
        {
            // The OID is looked up among hash algorithms and its friendly name is uppercased, so a
            // SHA-256 imprint gives "SHA256".
            HashAlgorithm = Oid.FromOidValue(algorithm.Value, OidGroup.HashAlgorithm).FriendlyName.ToUpper();
            BinaryHashedMessage = hash;
        }
    }
}
