/*
 * Wraps System.IO.Compression to create, extend, trim and extract zip files. Each method catches
 * every exception and turns it into -1, so the caller learns only success or failure, never the
 * cause. Single files become entries named by the file name alone. Directory additions keep paths
 * relative to the directory's parent.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace com.renterix.security
{
    /// <summary>
    /// Zip archive operations; each returns 1 when done and -1 when it failed.
    /// </summary>
    public class Zip
    {
        protected int ExtractZip(string zipFile, string targetDirectory)
        {
            try
            {
                // Files that already exist in the target directory are overwritten.
                ZipFile.ExtractToDirectory(zipFile, targetDirectory, true);
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        protected int CreateZipFromDirectory(string zipFile, string sourceDirectory)
        {
            try
            {
                // File.Delete does not throw when the file is missing, so this only removes an
                // earlier archive before the new one is written.
                File.Delete(zipFile);
                ZipFile.CreateFromDirectory(sourceDirectory, zipFile);
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        protected int CreateZipFromFile(string zipFile, string file)
        {
            try
            {
                File.Delete(zipFile);
                using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
                {
                    zip.CreateEntryFromFile(file, Path.GetFileName(file));
                }
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        protected int AddFiletoZip(string zipFile, string file)
        {
            try
            {
                // Update mode opens an existing archive or creates a new one. An entry already
                // holding this name is not replaced, so adding the same file twice leaves two
                // entries.
                using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Update))
                {
                    zip.CreateEntryFromFile(file, Path.GetFileName(file));
                }
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        protected int RemoveFileFromZip(string zipFile, string entryName)
        {
            try
            {
                using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Update))
                {
                    // GetEntry returns null for a missing name, and the resulting exception makes
                    // the method return -1.
                    zip.GetEntry(entryName).Delete();
                }
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Adds the directory's files under the directory's own name.
        /// </summary>
        protected int AddDirectoryToZip(string zipFile, string directory)
        {
            try
            {
                // Trimming a trailing separator makes GetDirectoryName return the parent. For
                // example, "/data/docs/" becomes "/data/docs", giving "/data", so
                // /data/docs/a/b.txt is stored as "docs/a/b.txt".
                string raiz = Path.GetDirectoryName(Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar));
                using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Update))
                {
                    foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                    {
                        // Separators are replaced with '/' so entry names look the same on every
                        // platform. Empty subdirectories produce no entries.
                        zip.CreateEntryFromFile(file, Path.GetRelativePath(raiz, file).Replace(Path.DirectorySeparatorChar, '/'));
                    }
                }
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
