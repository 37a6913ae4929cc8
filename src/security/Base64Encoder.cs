using System;

namespace com.renterix.security
{
    /// <summary>
    /// Base64 text of a byte array.
    /// </summary>
    public class Base64Encoder
    {
        private byte[] data;

        public Base64Encoder(byte[] data)
        {
            this.data = data;
        }

        public string GetEncoded()
        {
            return Convert.ToBase64String(data);
        }
    }
}
