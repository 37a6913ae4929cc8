/*
 * Tests ArchiveManagerImp on archives built by MakeArchive. Each archive is a PEM-framed PKCS#7
 * block followed by a GNU tar, which is either gzip'd and Base64-encoded or written raw.
 * MakeArchive signs with the shared Pki's signer and writes archive.sig into a temporary folder
 * that Dispose deletes. The tests call VerifyArchive with third arguments 0, 1 and 2, and
 * GetSignersData, then compare the result codes, the extracted files and the returned signer XML.
 */
using System.Formats.Asn1;
using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using com.renterix;
using Xunit;

namespace Security.Tests;

/// <summary>
/// Joining the "pki" collection hands the constructor the single Pki instance, whose signer
/// certificate sits in the user's My store during the run.
/// </summary>
[Collection("pki")]
public class ArchiveManagerTests(Pki pki) : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets its own temporary folder and
    /// archive.sig paths never collide.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("archive").FullName;
    /// <summary>
    /// Content of the a.png entry; the same array is compared after extraction and starts the
    /// signed content in raw-tar mode.
    /// </summary>
    static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 0x49, 0x48, 0x44, 0x52 };

    /// <summary>
    /// A signed archive as ArchiveManagerImp reads it: the PKCS#7 block, whose signer carries the
    /// signer XML in attribute 1.9.999.9, then the Base64 of a gzip'd GNU tar, or the tar itself
    /// with a signature over the files' contents.
    /// </summary>
    string MakeArchive(bool damaged, bool rawTar = false)
    {
        var tar = new MemoryStream();
        // With rawTar the tar goes straight into the MemoryStream; otherwise GZipStream wraps it
        // with leaveOpen true, so disposing it writes the gzip footer without closing tar.
        using (Stream target = rawTar ? tar : new GZipStream(tar, CompressionLevel.Optimal, true))
        using (var writer = new TarWriter(target, TarEntryFormat.Gnu))
        {
            foreach (var (name, bytes) in new[] { ("a.png", Png), ("sub/b.txt", Encoding.ASCII.GetBytes("second file")) })
            {
                writer.WriteEntry(new GnuTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(bytes) });
            }
        }
        // Read only after both using blocks end, because the tar end blocks and the gzip footer
        // are written on dispose.
        byte[] data = tar.ToArray();

        string xml = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n<SIGNER><NAME>" + new string('x', 300)
            + "</NAME><TIMEASCII>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</TIMEASCII></SIGNER>\0";
        var value = new AsnWriter(AsnEncodingRules.DER);
        // The attribute value is the Latin-1 bytes of the XML, trailing NUL included, inside a DER
        // OCTET STRING.
        value.WriteOctetString(Encoding.Latin1.GetBytes(xml));
        // Detached signature: in gzip mode over the gzip bytes themselves, in raw mode over the
        // two files' contents concatenated, a.png first, not over the tar.
        var cms = new SignedCms(new ContentInfo(rawTar ? Png.Concat(Encoding.ASCII.GetBytes("second file")).ToArray() : data), true);
        var cmsSigner = new CmsSigner(pki.Signer);
        cmsSigner.SignedAttributes.Add(new AsnEncodedData("1.9.999.9", value.Encode()));
        cms.ComputeSignature(cmsSigner);
        byte[] pkcs7 = cms.Encode();
        // Flipping the low bit of the last byte corrupts the PKCS#7 block for the refusal test.
        if (damaged) pkcs7[^1] ^= 1;

        string path = Path.Combine(dir, "archive.sig");
        // In raw mode the tar bytes become Latin-1 text and are written back with Latin-1, so
        // every byte reaches the file unchanged.
        File.WriteAllText(path, "-----BEGIN PKCS7-----\r\n" + Convert.ToBase64String(pkcs7, Base64FormattingOptions.InsertLineBreaks)
            + "\r\n-----END PKCS7-----\r\n" + (rawTar ? Encoding.Latin1.GetString(data) : Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)), Encoding.Latin1);
        return path;
    }

    [Fact]
    public void ExtractsAndVerifiesSignedArchive()
    {
        string archive = MakeArchive(false), output = Path.Combine(dir, "out");
        Directory.CreateDirectory(output);
        var manager = new ArchiveManagerImp();

        // After the call with 0 both entries exist under output, including the one in the sub
        // folder.
        Assert.Equal(1, manager.VerifyArchive(archive, output, 0));
        Assert.Equal(Png, File.ReadAllBytes(Path.Combine(output, "a.png")));
        Assert.Equal("second file", File.ReadAllText(Path.Combine(output, "sub", "b.txt")));
        Assert.Equal(1, manager.VerifyArchive(archive, output, 2));
        // The raw-tar archive, whose signature covers the file contents, is accepted with 2 as
        // well.
        Assert.Equal(1, manager.VerifyArchive(MakeArchive(false, true), output, 2));

        string signers = null;
        Assert.Equal(1, manager.GetSignersData(archive, ref signers));
        // The signer XML comes back inside a FILEDATAS element after the same XML declaration.
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\r\n<FILEDATAS>\r\n<SIGNER>", signers);
        Assert.Contains("<TIMEASCII>", signers);
    }

    [Fact]
    public void RefusesDamagedSignatureAndBadArguments()
    {
        string archive = MakeArchive(true);
        var manager = new ArchiveManagerImp();

        // One damaged archive gives different codes by third argument: -2 with 2 and -3 with 1; a
        // missing file gives -4.
        Assert.Equal(-2, manager.VerifyArchive(archive, dir, 2));
        Assert.Equal(-3, manager.VerifyArchive(archive, dir, 1));
        Assert.Equal(-4, manager.VerifyArchive(Path.Combine(dir, "missing"), dir, 0));
    }

    public void Dispose() => Directory.Delete(dir, true);
}
