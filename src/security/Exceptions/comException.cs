using System;

namespace com.renterix.security.Exceptions
{
    /// <summary>
    /// An error that the library's classes throw; their callers give it a numeric code, which
    /// nothing reads.
    /// </summary>
    public class comException : Exception
    {
        public comException(string message, Exception inner, int code) : base(message, inner)
        {
        }
    }
}
