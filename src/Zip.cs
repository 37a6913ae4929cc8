/*
 * Exposes the zip operations of com.renterix.security.Zip to COM under a fixed GUID with no
 * generated class interface, so COM clients reach them only through IZip.
 */
using System;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace com.renterix
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6777761E-8F66-4e44-BB9C-FEF1B49BDAB8")]
    [ComVisible(true)]
    public class Zip : com.renterix.security.Zip, IZip
    {
        #region Métodos IZip

        /// <summary>
        /// Each explicit IZip member passes its arguments unchanged to the base method of the same
        /// name and returns its int result, so the base class defines each behaviour and return
        /// code.
        /// </summary>
        int IZip.ExtractZip(string zipFilePath, string extractDirPath)
        {
            return base.ExtractZip(zipFilePath, extractDirPath);
        }

        int IZip.CreateZipFromDirectory(string dirPath, string zipFilePath)
        {
            return base.CreateZipFromDirectory(dirPath, zipFilePath);
        }

        int IZip.CreateZipFromFile(string lstFilesPath, string zipFilePath)
        {
            return base.CreateZipFromFile(lstFilesPath, zipFilePath);
        }

        int IZip.AddFiletoZip(string lstFilesPath, string zipFilePath)
        {
            return base.AddFiletoZip(lstFilesPath, zipFilePath);
        }

        int IZip.RemoveFileFromZip(string lstFilesPath, string zipFilePath)
        {
            return base.RemoveFileFromZip(lstFilesPath, zipFilePath);
        }

        int IZip.AddDirectoryToZip(string filePath, string zipFilePath)
        {
            return base.AddDirectoryToZip(filePath, zipFilePath);
        }

        #endregion
    }
}
