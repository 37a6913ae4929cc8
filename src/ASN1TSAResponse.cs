using com.renterix.security;
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
    /// <summary>
    /// This class allows you to read the content of the field WrappedResponse that
    /// arrives to a client from the TimeStamp Server.
    /// </summary>
    [Guid("DC6B0181-39CF-452f-922A-7CF65FDB06FC"), ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ASN1TSAResponse : com.renterix.security.ASN1TSAResponse, IASN1TSAResponse
    {
    }
}
