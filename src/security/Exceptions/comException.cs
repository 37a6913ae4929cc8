using System;

namespace com.renterix.security.Exceptions
{
    /// <summary>
    /// An error with the library's numeric code.
    /// </summary>
    public class comException : Exception
    {
        private int code;

        public int Code
        {
            get { return code; }
        }

        public comException(string message, Exception inner, int code) : base(message, inner)
        {
            this.code = code;
        }
    }
}
