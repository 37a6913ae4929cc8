using com.renterix.security;
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
    /// <summary>
    /// This class allows you to parse the content of a TimeStampToken.
    /// </summary>
    [Guid("055A4A4C-CE48-44e5-9BFA-9944DF3B819E"), ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ASN1TimeStampToken : com.renterix.security.ASN1TimeStampToken, IASN1TimeStampToken
    {
    }
}
