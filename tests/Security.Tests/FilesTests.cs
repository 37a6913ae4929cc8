/*
 * Tests the Zip and TSTConverter wrappers on files in a temporary folder that is created per test
 * and deleted by Dispose. Write creates a file along with its parent folders. Entries returns a
 * zip's entry names sorted, so the assertions do not depend on the order of entries. Success is 1,
 * while failure is -1 for the integer calls and null for the string calls.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using com.renterix;
using Xunit;

namespace Security.Tests;

public class FilesTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("files").FullName;

    string Write(string name, string text)
    {
        string path = Path.Combine(dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    static string[] Entries(string zip)
    {
        using ZipArchive archive = ZipFile.OpenRead(zip);
        return archive.Entries.Select(e => e.FullName).Order().ToArray();
    }

    [Fact]
    public void ZipCallsBuildAndExtractArchives()
    {
        IZip zip = new com.renterix.Zip();
        string a = Write("src/a.txt", "A"), b = Write("src/inner/b.txt", "B"), c = Write("c.txt", "C");
        string first = Path.Combine(dir, "first.zip"), second = Path.Combine(dir, "second.zip");

        // Entries are named relative to the source folder, so "src" itself does not appear in
        // them.
        Assert.Equal(1, zip.CreateZipFromDirectory(first, Path.Combine(dir, "src")));
        Assert.Equal(new[] { "a.txt", "inner/b.txt" }, Entries(first));
        Assert.Equal(1, zip.ExtractZip(first, Path.Combine(dir, "out")));
        Assert.Equal("B", File.ReadAllText(Path.Combine(dir, "out", "inner", "b.txt")));

        Assert.Equal(1, zip.CreateZipFromFile(second, c));
        // Built step by step: c.txt alone, then a.txt added and c.txt removed, then the inner
        // folder added under its own name, which gives the same two entries as the first zip.
        Assert.Equal(1, zip.AddFiletoZip(second, a));
        Assert.Equal(1, zip.RemoveFileFromZip(second, "c.txt"));
        Assert.Equal(1, zip.AddDirectoryToZip(second, Path.Combine(dir, "src", "inner")));
        Assert.Equal(new[] { "a.txt", "inner/b.txt" }, Entries(second));

        // Removing an entry that is already gone gives -1, as does extracting a zip that does not
        // exist.
        Assert.Equal(-1, zip.RemoveFileFromZip(second, "c.txt"));
        Assert.Equal(-1, zip.ExtractZip(Path.Combine(dir, "missing.zip"), dir));
    }

    [Fact]
    public void ConverterTurnsFilesToBase64AndBackAndHashesThem()
    {
        ITSTConverter converter = new TSTConverter();
        // 700 is not a multiple of 3 (700 = 3 × 233 + 1), so the Base64 ends with "==" padding,
        // which the round trip must handle.
        byte[] data = RandomNumberGenerator.GetBytes(700);
        string source = Path.Combine(dir, "data.bin"), b64 = Path.Combine(dir, "data.b64"), back = Path.Combine(dir, "back.bin");
        File.WriteAllBytes(source, data);

        Assert.Equal(Convert.ToBase64String(data), converter.ToBase64FromFile(source));
        Assert.Equal(1, converter.ToBase64FromFileToFile(source, b64));
        Assert.Equal(1, converter.FromBase64FromFileToFile(b64, back));
        Assert.Equal(data, File.ReadAllBytes(back));
        // Writing only the first 10 bytes replaces back.bin, which ends up 10 bytes long rather
        // than 700.
        Assert.Equal(1, converter.FromBase64ToFile(Convert.ToBase64String(data[..10]), back));
        Assert.Equal(data[..10], File.ReadAllBytes(back));
        // GetHash returns the digest in Base64; an unknown algorithm name returns null.
        Assert.Equal(Convert.ToBase64String(SHA256.HashData(data)), converter.GetHash("SHA256", source));

        Assert.Null(converter.GetHash("SHA3", source));
        Assert.Null(converter.ToBase64FromFile(Path.Combine(dir, "missing")));
        Assert.Equal(-1, converter.FromBase64ToFile("not base64!", back));
    }

    public void Dispose() => Directory.Delete(dir, true);
}
