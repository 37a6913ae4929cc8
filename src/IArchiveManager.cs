/*
 * Declares the COM-visible archive contract. VerifyArchive takes an input file, an output folder
 * and an int flag, and GetSignersData returns text through a ref string.
 */
using System;
using System.Runtime.InteropServices;

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("07882491-9765-11dc-942a-0013022cef25")]
    public interface IArchiveManager
    {

        int VerifyArchive(String FileInput, string FolderOutput, int flag);
        int GetSignersData(string FileInput, ref String BufferOutput);
        
    }
}
