using System;
using System.IO;

namespace com.renterix.security
{
    /// <summary>
    /// Base of the ASN.1 readers: decoding gives 1, or -1 when the input is not the reader's
    /// structure; the getters read the last structure decoded.
    /// </summary>
    public abstract class ASN1Reader
    {
        public int DecodeBase64(string base64)
        {
            Reset();
            try
            {
                Decode(Convert.FromBase64String(base64));
                return 1;
            }
            catch (Exception)
            {
                Reset();
                return -1;
            }
        }

        /// <summary>
        /// The file may hold DER, Base64 or PEM.
        /// </summary>
        public int DecodeByPath(string path)
        {
            Reset();
            try
            {
                Decode(ASN1Fields.ReadInput(File.ReadAllBytes(path)));
                return 1;
            }
            catch (Exception)
            {
                Reset();
                return -1;
            }
        }

        /// <summary>
        /// Throws when the bytes are not the reader's structure.
        /// </summary>
        protected abstract void Decode(byte[] der);

        protected abstract void Reset();
    }
}
