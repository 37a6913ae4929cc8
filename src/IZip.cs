/*
 * Declares COM-visible zip operations that take the archive name first and a file or directory
 * second, and return int. They extract, create from a directory or file, add or remove a file, and
 * add a directory.
 */
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("6568F16D-E0E0-4a5f-8852-BCE4E4BCA98E")]
    public interface IZip
    {
        int ExtractZip(String zipFileName, String targetDirectory);
        int CreateZipFromDirectory(String zipFileName, String sourceDirectory);
        int CreateZipFromFile(String zipFileName, String fileName);
        int AddFiletoZip(String zipFileName, String fileName);
        int RemoveFileFromZip(String zipFileName, String fileName);

        int AddDirectoryToZip(String zipFileName, String directoryName);
    }
}
