/*
 * Runs the revocation and trusted-time paths of TimeStampImp, SignerImp and Verifier against the
 * Pki fixture's OCSP responder, time-stamping server and SNTP server. Each path reads connection
 * XML built by Pki.Config. The Ocsp and Tsa properties supply its element pairs; the OCSP URL goes
 * in as LDAP_HOST and its port as LDAP_PORT. The Signer helper prepares a SignerImp with that
 * configuration, a chosen certificate and the content file, and asserts that SetSigner succeeds.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using com.renterix;
using Xunit;

namespace Security.Tests;

[Collection("pki")]
public class RevocationTests(Pki pki) : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("revocation").FullName;
    /// <summary>
    /// One random content per test; ContentFile writes it to the same path on each call, so every
    /// signer and verifier sees the same bytes.
    /// </summary>
    readonly byte[] content = RandomNumberGenerator.GetBytes(1000);

    (string, string)[] Ocsp => new[] { ("LDAP_HOST", pki.OcspUrl), ("LDAP_PORT", new Uri(pki.OcspUrl).Port.ToString()) };
    (string, string)[] Tsa => new[] { ("TSA_HOST", pki.TsaUrl), ("TSA_PORT", pki.TsaHttpPort.ToString()) };

    string ContentFile()
    {
        string path = Path.Combine(dir, "content.bin");
        File.WriteAllBytes(path, content);
        return path;
    }

    SignerImp Signer(string cn, string config)
    {
        var signer = new SignerImp();
        signer.SetLDAPConf(config);
        Assert.Equal(1, signer.SetSigner(cn, "SHA1"));
        signer.SetContentPath(ContentFile());
        return signer;
    }

    [Fact]
    public void IsRevoquedAsksTheOcspResponder()
    {
        var tsa = new TimeStampImp();
        string config = Pki.Config(Ocsp), saved = Path.Combine(dir, "response.der");

        // The valid signer gives 1, and the saved raw response decodes to a CertID whose serial is
        // the signer's.
        Assert.Equal(1, tsa.isRevoqued(pki.Signer, config, saved));
        var response = new ASN1OCSPResponse();
        Assert.Equal(1, response.DecodeByPath(saved));
        Assert.Equal(pki.Signer.SerialNumber, response.GetRespCertIDSerialNumber(0));

        // The revoked certificate gives -106, and RevocationTime holds the revocation instant as
        // generalized time to the second, matching RevokedAt, which Pki rounded to whole seconds.
        Assert.Equal(-106, tsa.isRevoqued(pki.Revoked, config));
        Assert.Equal(pki.RevokedAt.ToString("yyyyMMddHHmmss'Z'"), tsa.RevocationTime);
        // A free port that was just released has no listener and gives -104; an empty
        // configuration gives -101.
        Assert.Equal(-104, tsa.isRevoqued(pki.Signer, Pki.Config(("LDAP_HOST", $"http://127.0.0.1:{Pki.FreePort()}/"))));
        Assert.Equal(-101, tsa.isRevoqued(pki.Signer, ""));

        // A responder certificate with a critical OCSP-signing usage, written as PEM under the
        // name that OcspSigner selects.
        X509Certificate2 responder = pki.Issue("Security Test Responder " + pki.Id, new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.9") }, true));
        File.WriteAllText(pki.PemPath("responder.crt"), responder.ExportCertificatePem());
        File.WriteAllText(pki.PemPath("responder.key"), responder.GetRSAPrivateKey().ExportPkcs8PrivateKeyPem());
        try
        {
            // Responses signed by that responder are accepted, while those signed by the TSA
            // certificate, which lacks the usage, give -104.
            foreach (var (signer, expected) in new[] { ("responder", 1), ("tsa", -104) })
            {
                pki.OcspSigner = signer;
                Assert.Equal(expected, tsa.isRevoqued(pki.Signer, config));
            }
        }
        finally
        {
            // The Pki instance is shared with every later test, so the root is restored as the
            // response signer even when an assertion fails.
            pki.OcspSigner = "ca";
        }
    }

    [Fact]
    public void ChecksSignerAtATimeAndAgainstRevocation()
    {
        string config = Pki.Config(Ocsp);
        string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

        Assert.Equal(1, Signer(pki.SignerCN, config).isValidNorevoquedSignerCertificate(now, config));
        // Ten days ago is before the signer's NotBefore, one day back, so the check at that time
        // gives 0.
        Assert.Equal(0, Signer(pki.SignerCN, config).isValidNorevoquedSignerCertificate(DateTime.UtcNow.AddDays(-10).ToString("yyyy-MM-ddTHH:mm:ssZ"), config));
        Assert.Equal(0, Signer(pki.RevokedCN, config).isValidNorevoquedSignerCertificate(now, config));
    }

    [Fact]
    public void SigningChecksRevocation()
    {
        string config = Pki.Config(Ocsp.Concat(Tsa).ToArray());

        Assert.Equal(1, Signer(pki.SignerCN, config).Create(3));
        // Expected codes written as 100 - 106, that is -6, are what signing and verifying return
        // for the revoked certificate.
        Assert.Equal(100 - 106, Signer(pki.RevokedCN, config).Create(3));
        Assert.Equal(1, Signer(pki.SignerCN, config).Create(1));
        // CreateSignHash takes the Base64 SHA-1 of the content instead of the file and refuses the
        // revoked certificate with the same code.
        Assert.Equal(100 - 106, Signer(pki.RevokedCN, config).CreateSignHash(pki.RevokedCN, "SHA1", Convert.ToBase64String(SHA1.HashData(content)), 3));
    }

    [Fact]
    public void VerifierChecksRevocationAndTheTimeOfTheTimestamp()
    {
        string config = Pki.Config(Ocsp.Concat(Tsa).ToArray());
        Verifier Verifier(string cn)
        {
            SignerImp signer = Signer(cn, config);
            Assert.Equal(1, signer.Create(4));
            var verifier = new Verifier();
            verifier.SetLDAPConf(config);
            verifier.SetHeader(signer.GetPKCS7());
            verifier.SetContentPath(ContentFile());
            return verifier;
        }

        Assert.Equal(1, Verifier(pki.SignerCN).Verify(3));
        Assert.Equal(1, Verifier(pki.SignerCN).Verify(1));
        // The revoked signer's own Create(4) succeeds inside the helper; only Verify(3) against
        // the responder refuses it.
        Verifier revoked = Verifier(pki.RevokedCN);
        Assert.Equal(100 - 106, revoked.Verify(3));

        var tsa = new TimeStampImp();
        // A timestamp over the same SHA-1 hash, taken now and so before RevokedAt a day ahead;
        // once it is set on the revoked signature, Verify(3, 2) accepts it.
        Assert.Equal(1, tsa.CreateTimeStamp(pki.TsaUrl, pki.TsaHttpPort, "", Convert.ToBase64String(SHA1.HashData(content)), "SHA1", 10, 4));
        Assert.Equal(1, revoked.SetTimeStamp1(tsa.GetTimeStamp()));
        Assert.Equal(1, revoked.Verify(3, 2));

        string xml = Path.Combine(dir, "doc.xml"), signedXml = Path.Combine(dir, "signed.xml"), saved = Path.Combine(dir, "xml-response.der");
        File.WriteAllText(xml, "<doc/>");
        Assert.Equal(1, new SignerImp().CreateXMLDSign(xml, signedXml, pki.SignerCN, 200, 4));
        var xmlVerifier = new Verifier();
        xmlVerifier.SetLDAPConf(config);
        // During verification the XMLDSig path writes the OCSP response to the given path.
        Assert.Equal(1, xmlVerifier.VerifyXMLDSign(signedXml, 3, 0, saved));
        Assert.True(File.Exists(saved));
    }

    [Fact]
    public void TrustedTimeComesBySntp()
    {
        foreach (var (server, code) in new[] { (pki.SntpServer, "100059: 127.0.0.1"), ("127.0.0.2", "100061") })
        {
            // Pki.Config inserts values unescaped, so the nested SNTP_SERVER element stays markup
            // inside SNTP_SERVERS.
            string config = Pki.Config(("SNTP_TIMEOUT", "1000"), ("SNTP_SERVERS", $"<SNTP_SERVER>{server}</SNTP_SERVER>"));
            string stadistics = null;

            Assert.Equal(1, Signer(pki.SignerCN, config).Create(2, "", ref stadistics));
            Assert.Contains("<Result>" + code, stadistics);
        }
    }

    public void Dispose() => Directory.Delete(dir, true);
}
