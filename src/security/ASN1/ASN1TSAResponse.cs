/*
 * Parses a TimeStampResp, SEQUENCE { PKIStatusInfo, optional token }: it reads the status integer,
 * an optional freeText list and an optional failInfo bit string. If the token is present, its
 * encoding goes whole to ASN1TimeStampToken's Decode. The three status fields are assigned only
 * after every read succeeds. A response with no token still decodes, and the token getters then
 * keep their reset values.
 */
using System.Collections.Generic;
using System.Formats.Asn1;

namespace com.renterix.security
{
    /// <summary>
    /// Reads a TSA's TimeStampResp: its status, then its token as ASN1TimeStampToken does.
    /// </summary>
    public class ASN1TSAResponse : ASN1TimeStampToken
    {
        private int status = -1;
        private string statusString = string.Empty;
        private int failInfo = -1;

        protected override void Decode(byte[] der)
        {
            AsnReader top = new AsnReader(der, AsnEncodingRules.BER);
            AsnReader response = top.ReadSequence();
            // Bytes after the outer SEQUENCE make the decode fail.
            top.ThrowIfNotEmpty();
            AsnReader statusInfo = response.ReadSequence();
            // The cast to int throws for a status that does not fit in an int, and the decode then
            // fails.
            int estado = (int)statusInfo.ReadInteger();
            List<string> textos = new List<string>();
            // freeText is a SEQUENCE of UTF8String and failInfo is a BIT STRING, so peeking at the
            // tag tells which optional field comes next.
            if (statusInfo.HasData && statusInfo.PeekTag().HasSameClassAndValue(Asn1Tag.Sequence))
            {
                AsnReader freeText = statusInfo.ReadSequence();
                while (freeText.HasData)
                {
                    textos.Add(freeText.ReadCharacterString(UniversalTagNumber.UTF8String));
                }
            }
            int fallo = 0;
            if (statusInfo.HasData)
            {
                int unused;
                byte[] bits = statusInfo.ReadBitString(out unused);
                // Bit n of PKIFailureInfo (n = 0 the first bit) gives the value 2^n.
                for (int n = 0; n < bits.Length * 8; n++)
                {
                    // Example: a first byte of 0x04 matches 0x80 >> 5, so n = 5 and fallo becomes
                    // 32.
                    if ((bits[n / 8] & (0x80 >> (n % 8))) != 0)
                    {
                        fallo |= 1 << n;
                    }
                }
            }
            statusInfo.ThrowIfNotEmpty();
            if (response.HasData)
            {
                base.Decode(response.ReadEncodedValue().ToArray());
            }
            // Nothing may follow the token inside the response.
            response.ThrowIfNotEmpty();
            status = estado;
            statusString = string.Join("; ", textos);
            failInfo = fallo;
        }

        protected override void Reset()
        {
            base.Reset();
            status = -1;
            statusString = string.Empty;
            failInfo = -1;
        }

        /// <summary>
        /// -1 before any successful decode.
        /// </summary>
        public int GetStatus()
        {
            return status;
        }

        public string GetStatusString()
        {
            return statusString;
        }

        public int GetStatusPKIFailureInfo()
        {
            return failInfo;
        }
    }
}
