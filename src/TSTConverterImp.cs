/*
 * Converts files to and from Base64 and hashes a file's bytes, reporting failure instead of
 * throwing: the int methods give 1 or -1 and the string methods give null. The FileToFile methods
 * chain the single-step ones, so a failure in either step, reading or writing, comes out the same
 * way.
 */
using System;
using System.IO;
using com.renterix.security;

namespace com.renterix
{
    /// <summary>
    /// Base64 and hash conversions of files: 1 done, -1 failed; texts are null on failure.
    /// </summary>
    public class TSTConverterImp
    {
        public int FromBase64FromFileToFile(String source, String destination)
        {
            try
            {
                // A read failure lands in this catch; a bad Base64 text or a failed write is
                // already turned into -1 inside FromBase64ToFile.
                return FromBase64ToFile(File.ReadAllText(source), destination);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int FromBase64ToFile(String content, String path)
        {
            try
            {
                File.WriteAllBytes(path, Convert.FromBase64String(content));
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int ToBase64FromFileToFile(String source, String destination)
        {
            // A null here means the source could not be read, so nothing is written.
            String content = ToBase64FromFile(source);
            if (content == null)
            {
                return -1;
            }
            try
            {
                File.WriteAllText(destination, content);
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public String ToBase64FromFile(String path)
        {
            try
            {
                return Convert.ToBase64String(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The file's hash in Base64, for MD5, SHA1, SHA256, SHA384 and SHA512.
        /// </summary>
        public String GetHash(String hash, String pathFile)
        {
            try
            {
                // A null from Hash is passed on as null rather than encoded.
                byte[] valor = new AuxFunctions().Hash(File.ReadAllBytes(pathFile), hash);
                if (valor == null)
                {
                    return null;
                }
                return Convert.ToBase64String(valor);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
