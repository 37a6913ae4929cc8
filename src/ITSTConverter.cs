/*
 * Declares COM-visible Base64 conversions between strings and files, and a GetHash call taking the
 * strings hash and pathFile. Results come back as int or string.
 */
using System;
using System.Runtime.InteropServices;

namespace com.renterix
{
    [ComVisible(true)]
    [Guid("b3f28b42-56dc-11dc-93de-00037af116c5")]
    public interface ITSTConverter
    {
        int FromBase64FromFileToFile(String source, String destination);

        int FromBase64ToFile(String content, String path);

        string GetHash(String hash, String pathFile);

        String ToBase64FromFile(String path);

        int ToBase64FromFileToFile(String source, String destination);
    }
}
