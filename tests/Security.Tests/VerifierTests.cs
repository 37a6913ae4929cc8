/*
 * Tests Verifier against detached signatures made by SignerImp with the shared Pki fixture, both
 * from a content file and from content streamed in Base64 pieces; each test works in its own
 * temporary directory, deleted by Dispose.
 */
using System.Security.Cryptography;
using com.renterix;
using Xunit;

namespace Security.Tests;

[Collection("pki")]
public class VerifierTests(Pki pki) : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("verifier").FullName;

    string Sign(byte[] content, out string path)
    {
        path = Path.Combine(dir, "content.bin");
        File.WriteAllBytes(path, content);
        var signer = new SignerImp();
        signer.SetSigner(pki.SignerCN, "SHA1");
        signer.SetContentPath(path);
        Assert.Equal(1, signer.Create(4));
        return signer.GetPKCS7();
    }

    [Fact]
    public void VerifiesDetachedSignature()
    {
        byte[] content = RandomNumberGenerator.GetBytes(3000);
        string pkcs7 = Sign(content, out string path);
        var verifier = new Verifier();
        verifier.SetHeader(pkcs7);
        verifier.SetContentPath(path);

        Assert.Equal(1, verifier.Verify(4));
        Assert.Equal(pki.Signer.Subject, verifier.GetSubject());

        // Flipping one bit of the content and setting the path again makes verification give -2; a
        // verifier with no header set gives -1.
        content[0] ^= 1;
        File.WriteAllBytes(path, content);
        verifier.SetContentPath(path);
        Assert.Equal(-2, verifier.Verify(4));

        var noHeader = new Verifier();
        noHeader.SetContentPath(path);
        Assert.Equal(-1, noHeader.Verify(4));
    }

    [Fact]
    public void StreamingVerifiesTheWholeContent()
    {
        byte[] content = RandomNumberGenerator.GetBytes(4000);
        var verifier = new Verifier();
        verifier.SetHeader(Sign(content, out _));

        Assert.Equal(1, verifier.VerifyInit());
        // The 4000 bytes go in as four pieces of 999 and a last piece of 4, each accepted with 1.
        foreach (byte[] piece in content.Chunk(999))
        {
            Assert.Equal(1, verifier.VerifyUpdate(Convert.ToBase64String(piece)));
        }
        Assert.Equal(1, verifier.VerifyFinal(4));
    }

    public void Dispose() => Directory.Delete(dir, true);
}
