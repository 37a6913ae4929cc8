/*
 * Declares one COM-visible member that maps a file path to an int file-type code.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("27812B9E-07D1-4697-A554-D88B00455FE2")]
    public interface IASN1Util
    {
        
        int GetFileType(string path);
    }
}
