/*
 * Shared helpers built on BaseImp: file reads and writes, hashing by algorithm name, a
 * one-char-per-byte mapping between strings and bytes, reading big-endian integers, comparing byte
 * arrays, CMS signature checking and GeneralizedTime parsing. VerifySignature opens a statistics
 * event in eventsAux before its work and closes it on both the success and failure paths, adding
 * the exception message on failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace com.renterix.security
{
    /// <summary>
    /// File, hash, byte and signature helpers shared by the jobs.
    /// </summary>
    public class AuxFunctions : BaseImp
    {
        /// <summary>
        /// Passed by ref to the inherited StartStadisticsEvent and EndStadisticsEvent methods.
        /// </summary>
        public List<StadisticsEvent> eventsAux = new List<StadisticsEvent>();

        public byte[] readFile(string path)
        {
            return File.ReadAllBytes(path);
        }

        public void writeFile(byte[] data, string path)
        {
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// Writes the text one byte per char into folder/name, creating the folders.
        /// </summary>
        public int creaFile(string folder, string name, string content)
        {
            // Any exception, such as a bad path or a denied write, gives -1.
            try
            {
                string path = Path.Combine(folder, name);
                // Taking the full path first means a bare file name still yields its directory,
                // the current one, to create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                writeFile(FromStringToBytes(content), path);
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public byte[] Hash(byte[] data, string algorithm)
        {
            // Names are matched exactly and are case-sensitive: "sha256" or any unknown name
            // returns null.
            switch (algorithm)
            {
                case "MD5":
                    return MD5.HashData(data);
                case "SHA1":
                    return SHA1.HashData(data);
                case "SHA256":
                    return SHA256.HashData(data);
                case "SHA384":
                    return SHA384.HashData(data);
                case "SHA512":
                    return SHA512.HashData(data);
            }
            return null;
        }

        /// <summary>
        /// One char per byte, so that byte patterns can be searched as text.
        /// </summary>
        public string FromBytesToString(byte[] data)
        {
            char[] texto = new char[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Byte 0xE9 becomes U+00E9, so FromStringToBytes restores exactly the same bytes.
                texto[i] = (char)data[i];
            }
            return new string(texto);
        }

        private byte[] FromStringToBytes(string text)
        {
            byte[] data = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                data[i] = (byte)text[i];
            }
            return data;
        }

        /// <summary>
        /// The big-endian number in data[offset .. offset + length - 1].
        /// </summary>
        public int FromBytesToInt(byte[] data, int offset, int length)
        {
            // Example: bytes 01 02 with length 2 give 0x0102 = 258. A length of 0 gives 0, and
            // bytes beyond the fourth shift the earliest ones out.
            int numero = 0;
            for (int i = offset; i < offset + length; i++)
            {
                numero = (numero << 8) | data[i];
            }
            return numero;
        }

        public bool IsEqualByteArray(byte[] a, byte[] b)
        {
            // Two null arrays also compare as unequal.
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the CMS signature: over data when detached; when attached the embedded content
        /// is handed back in data.
        /// </summary>
        public bool VerifySignature(byte[] pkcs7, ref byte[] data, bool attached)
        {
            int evento = StartStadisticsEvent(ref eventsAux, StadisticsEventType.Hash);
            try
            {
                SignedCms signedCms = new SignedCms();
                if (!attached)
                {
                    // When detached, the first SignedCms is replaced by one carrying the caller's
                    // data as content, marked detached.
                    signedCms = new SignedCms(new ContentInfo(data), true);
                }
                signedCms.Decode(pkcs7);
                // Only the signatures are checked, not the certificate chains.
                signedCms.CheckSignature(true);
                if (attached)
                {
                    // For an attached signature, the caller's data is replaced with the content
                    // embedded in the container.
                    data = signedCms.ContentInfo.Content;
                }
                EndStadisticsEvent(ref eventsAux, evento);
                return true;
            }
            catch (Exception e)
            {
                EndStadisticsEvent(ref eventsAux, evento, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Parses a GeneralizedTime "yyyyMMddHHmmssZ" as UTC.
        /// </summary>
        public static DateTime DateTimeFromString(string time)
        {
            // Only this exact form parses; fractional seconds or an offset throw FormatException.
            // The result has Kind Utc.
            return DateTime.ParseExact(time, "yyyyMMddHHmmss'Z'", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
