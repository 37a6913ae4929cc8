/*
 * Tests signing with SignerImp against certificates from the shared Pki fixture, checking its
 * results independently with SignedCms: whole-file, streamed and hash-based CMS signatures,
 * XML-DSig signing checked by Verifier, and the codes returned for refused input. Each test writes
 * its inputs into a temporary directory that Dispose deletes.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Xml.Linq;
using com.renterix;
using Xunit;

namespace Security.Tests;

[Collection("pki")]
public class SignerTests(Pki pki) : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own directory and its own 5000
    /// random bytes, while the "pki" collection shares one Pki fixture.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("signer").FullName;
    readonly byte[] content = RandomNumberGenerator.GetBytes(5000);

    string ContentFile()
    {
        string path = Path.Combine(dir, "content.bin");
        File.WriteAllBytes(path, content);
        return path;
    }

    /// <summary>
    /// Rebuilds the detached signature around the expected content; CheckSignature(true) checks
    /// only the signature, not the certificate chain, and throws if content and signature differ,
    /// which fails the calling test.
    /// </summary>
    static SignedCms Detached(string pkcs7, byte[] content)
    {
        var cms = new SignedCms(new ContentInfo(content), true);
        cms.Decode(Convert.FromBase64String(pkcs7));
        cms.CheckSignature(true);
        return cms;
    }

    [Fact]
    public void CreateSignsContentDetached()
    {
        var signer = new SignerImp();
        var statuses = new List<SignerStatus>();
        signer.SigningDelegate = statuses.Add;
        Assert.Equal(1, signer.SetSigner(pki.SignerCN, "SHA1"));
        signer.SetContentPath(ContentFile());
        string stadistics = null;

        Assert.Equal(1, signer.Create(4, "", ref stadistics));

        SignedCms cms = Detached(signer.GetPKCS7(), content);
        Assert.Equal(pki.Signer.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
        // The recorded digest algorithm is the SHA-1 object identifier, matching the SHA1 passed
        // to SetSigner.
        Assert.Equal("1.3.14.3.2.26", cms.SignerInfos[0].DigestAlgorithm.Value);
        // GetSignHash hashes the raw signature value, not the content: the expected value is
        // SHA-256 over GetSignature(), in Base64.
        Assert.Equal(Convert.ToBase64String(SHA256.HashData(cms.SignerInfos[0].GetSignature())), signer.GetSignHash("SHA256"));
        Assert.Equal("CMSSign", XElement.Parse(stadistics).Element("Event").Attribute("type").Value);
        Assert.Equal(SignerStatus.FinalizedOK, statuses.Last());
    }

    [Fact]
    public void CreateRefusesUnknownSignerAndMissingContent()
    {
        var signer = new SignerImp();
        // An unknown name gives -1, and a known signer with SHA256 gives -2; SetSigner1 picks by
        // issuer and serial number, giving -1 when the serial does not match. Create with no
        // content path gives -2 and leaves no PKCS#7.
        Assert.Equal(-1, signer.SetSigner("no such signer", "SHA1"));
        Assert.Equal(-2, signer.SetSigner(pki.SignerCN, "SHA256"));
        Assert.Equal(-1, signer.SetSigner1(pki.Signer.Issuer, "00", "SHA1"));
        Assert.Equal(1, signer.SetSigner1(pki.Signer.Issuer, pki.Signer.SerialNumber, "SHA1"));
        Assert.Equal(-2, signer.Create(4));
        Assert.Null(signer.GetPKCS7());
    }

    [Fact]
    public void StreamingSignsTheWholeContent()
    {
        var signer = new SignerImp();
        signer.SetSigner(pki.SignerCN, "SHA1");
        signer.SignInit();
        // The 5000 bytes come as pieces of 1500, 1500, 1500 and 500, each Base64-encoded on its
        // own; checking against the full content fails if a piece is lost or reordered.
        foreach (byte[] piece in content.Chunk(1500))
        {
            signer.SignUpdate(Convert.ToBase64String(piece));
        }
        signer.SignFinal(4);

        Detached(signer.GetPKCS7(), content);
    }

    [Fact]
    public void SignsHashAndVerifierAcceptsIt()
    {
        var signer = new SignerImp();
        string hash = Convert.ToBase64String(SHA1.HashData(content));

        // A signature made from a precomputed SHA-1 hash verifies against the original content,
        // like one made over the content itself.
        Assert.Equal(1, signer.CreateSignHash(pki.SignerCN, "SHA1", hash, 4));
        Detached(signer.GetPKCS7(), content);

        var verifier = new VerifierImp();
        verifier.SetHeader(signer.GetPKCS7());
        verifier.SetContent(hash);
        Assert.Equal(1, verifier.VerifySignHash("SHA1", 4));
        verifier.SetContent(Convert.ToBase64String(SHA1.HashData(new byte[] { 1 })));
        // VerifySignHash compares against the hash given to SetContent, so a hash of other data
        // gives -2.
        Assert.Equal(-2, verifier.VerifySignHash("SHA1", 4));

        // A 16-byte MD5 hash offered as SHA1 gives -2.
        Assert.Equal(-2, signer.CreateSignHash(pki.SignerCN, "SHA1", Convert.ToBase64String(MD5.HashData(content)), 4));
    }

    [Theory]
    [InlineData(200)]
    [InlineData(300)]
    public void XmlDSigSignsAndVerifies(int format)
    {
        string input = Path.Combine(dir, "doc.xml"), signed = Path.Combine(dir, "signed.xml");
        File.WriteAllText(input, "<doc><item>value</item></doc>");
        var signer = new SignerImp();

        Assert.Equal(1, signer.CreateXMLDSign(input, signed, pki.SignerCN, format, 4));
        Assert.Contains("<SignatureValue>", signer.GetXMLDSign());
        Assert.NotNull(signer.GetXMLDSignHash("SHA1"));

        var verifier = new Verifier();
        Assert.Equal(1, verifier.VerifyXMLDSign(signed, 4, 0));
        Assert.Equal(pki.Signer.Subject, verifier.GetSubjectXML());

        // Changing the signed element's text breaks the reference digest, so verification gives
        // -2.
        File.WriteAllText(signed, File.ReadAllText(signed).Replace(">value<", ">other<"));
        Assert.Equal(-2, verifier.VerifyXMLDSign(signed, 4, 0));
    }

    [Fact]
    public void XmlDSigDetachedIsRefusedByThePlatform()
    {
        string input = Path.Combine(dir, "doc.xml");
        File.WriteAllText(input, "<doc/>");

        // Format 100, which the test name calls detached, gives -30 instead of a signed file.
        Assert.Equal(-30, new SignerImp().CreateXMLDSign(input, Path.Combine(dir, "signed.xml"), pki.SignerCN, 100, 4));
    }

    public void Dispose() => Directory.Delete(dir, true);
}
