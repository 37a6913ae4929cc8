/*
 * Tests TimeStampImp against the Pki fixture's time-stamping service over HTTP and over a
 * length-framed XML protocol, covering proxy handling, token verification, and signing and
 * verifying with time stamps through SignerImp and Verifier. Proxy logins are tested in a child
 * process: the test starts this same assembly with dotnet, which runs Main, so the system proxy
 * comes from that process's own environment. AssertToken decodes each returned token independently
 * with Rfc3161TimestampToken to check its hash and time.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Xml.Linq;
using com.renterix;
using Xunit;

namespace Security.Tests;

[Collection("pki")]
public class TimestampTests(Pki pki) : IDisposable
{
    /// <summary>
    /// The schema identifier the XML-protocol service accepts; any other schema is refused with -2.
    /// </summary>
    const string Schema = "http://www.land-registry.example/schema/TimeStamp/RENTERIX_eTimeStamp.xsd";
    readonly string dir = Directory.CreateTempSubdirectory("timestamp").FullName;
    readonly byte[] content = RandomNumberGenerator.GetBytes(2000);

    /// <summary>
    /// Service location as configuration text, used by calls that pass an empty URL and port 0.
    /// </summary>
    string TsaConfig() => Pki.Config(("TSA_HOST", pki.TsaUrl), ("TSA_PORT", pki.TsaHttpPort.ToString()));

    string Stamp(byte[] hash)
    {
        var tsa = new TimeStampImp();
        Assert.Equal(1, tsa.CreateTimeStamp(pki.TsaUrl, pki.TsaHttpPort, "", Convert.ToBase64String(hash), "SHA1", 10, 4));
        return tsa.GetTimeStamp();
    }

    static void AssertToken(TimeStampImp tsa, byte[] hash)
    {
        var token = new SignedCms();
        token.Decode(Convert.FromBase64String(tsa.GetTimeStamp()));
        // The token is re-encoded before TryDecode, and its message hash must equal the hash that
        // was stamped.
        Assert.True(Rfc3161TimestampToken.TryDecode(token.Encode(), out var decoded, out _));
        Assert.Equal(hash, decoded.TokenInfo.GetMessageHash().ToArray());
        // GetTime reports the token's UTC time as 14 digits followed by a literal Z.
        Assert.Equal(decoded.TokenInfo.Timestamp.UtcDateTime.ToString("yyyyMMddHHmmss'Z'"), tsa.GetTime());
    }

    [Fact]
    public void CreatesTimestampsOverHttp()
    {
        byte[] sha1 = SHA1.HashData(content), sha256 = SHA256.HashData(content);
        var tsa = new TimeStampImp();
        string stadistics = null;

        Assert.Equal(1, tsa.CreateTimeStamp(pki.TsaUrl, pki.TsaHttpPort, "", Convert.ToBase64String(sha1), "SHA1", 10, 2, "", ref stadistics));
        AssertToken(tsa, sha1);
        Assert.Equal(pki.Tsa.Subject, tsa.GetSubject());
        // Statistics come back as XML; the first Event names the call, and one of the later events
        // records the request to the service.
        var events = XElement.Parse(stadistics).Elements("Event").Select(e => e.Attribute("type").Value).ToList();
        Assert.Equal("CreateTimeStamp", events[0]);
        Assert.Contains("_7_RequestTsa", events);

        tsa.SetLDAPConf(TsaConfig());
        // An empty URL and port 0 make the call take host and port from the configuration set just
        // before.
        Assert.Equal(1, tsa.CreateTimeStamp("", 0, "", Convert.ToBase64String(sha256), "SHA256", 10, 2));
        AssertToken(tsa, sha256);

        // A TSA that asks for a login gets none: the proxy's user and password are for the proxy.
        var challenging = new HttpListener();
        int port = Pki.FreePort();
        challenging.Prefixes.Add($"http://127.0.0.1:{port}/");
        challenging.Start();
        var authorizations = new List<string>();
        // Answers every request with 401 and a Basic challenge, recording the Authorization header
        // it received; the loop ends only when GetContext fails after Stop.
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext context = challenging.GetContext();
                authorizations.Add(context.Request.Headers["Authorization"]);
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"tsa\"");
                context.Response.Close();
            }
        });
        tsa.SetLDAPConf(Pki.Config(("PROXY_USER", "tester"), ("PROXY_PASSWORD", "secret")));
        Assert.Equal(-1, tsa.CreateTimeStamp($"http://127.0.0.1:{port}/", port, "", Convert.ToBase64String(sha1), "SHA1", 10, 4));
        challenging.Stop();
        Assert.NotEmpty(authorizations);
        // Every request arrived without an Authorization header, so the proxy login was never sent
        // to the service.
        Assert.All(authorizations, Assert.Null);

        // Through the system proxy (http_proxy: tinyproxy), in a new process, each call goes with its own proxy login.
        (int proxyPort, string user, string password) = pki.Proxy;
        // The child runs Main with the service URL, port and proxy login; http_proxy is set only
        // in its environment, leaving this process's proxy unchanged.
        var start = new ProcessStartInfo("dotnet", [typeof(TimestampTests).Assembly.Location, pki.TsaUrl, pki.TsaHttpPort.ToString(), user, password]) { RedirectStandardOutput = true };
        start.Environment["http_proxy"] = $"http://127.0.0.1:{proxyPort}";
        using Process calls = Process.Start(start);
        // Without the proxy login the call fails and with it the call succeeds, showing that each
        // TimeStampImp sends its own login.
        Assert.Equal("-1 1", calls.StandardOutput.ReadToEnd().Trim());
    }

    /// <summary>
    /// dotnet Security.Tests.dll TSA_URL TSA_PORT USER PASSWORD: a timestamp without the proxy login, then one with it; prints both results.
    /// </summary>
    static void Main(string[] args)
    {
        // Any fixed bytes serve as content, since only the two result codes are printed.
        string hash = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(args[0])));
        var without = new TimeStampImp();
        var with = new TimeStampImp();
        with.SetLDAPConf(Pki.Config(("PROXY_USER", args[2]), ("PROXY_PASSWORD", args[3])));
        int first = without.CreateTimeStamp(args[0], int.Parse(args[1]), "", hash, "SHA1", 10, 4);
        Console.WriteLine(first + " " + with.CreateTimeStamp(args[0], int.Parse(args[1]), "", hash, "SHA1", 10, 4));
    }

    [Fact]
    public void CreatesTimestampsOverTheXmlProtocol()
    {
        byte[] hash = SHA1.HashData(content);
        var tsa = new TimeStampImp();

        Assert.Equal(1, tsa.CreateTimeStamp("127.0.0.1", pki.TsaXmlPort, Schema, Convert.ToBase64String(hash), "SHA1", 20, 2));
        AssertToken(tsa, hash);
        // A wrong schema gives -2 and clears the token from the earlier call, so GetTimeStamp
        // returns an empty string.
        Assert.Equal(-2, tsa.CreateTimeStamp("127.0.0.1", pki.TsaXmlPort, "http://other.example/schema.xsd", Convert.ToBase64String(hash), "SHA1", 20, 2));
        Assert.Equal("", tsa.GetTimeStamp());
    }

    [Fact]
    public void HttpPasarelaTunnelsThroughTheProxy()
    {
        (int port, string user, string password) = pki.Proxy;
        // Opens a socket to the XML port through the authenticating proxy; a wrong password yields
        // null instead.
        Socket tunnel = new HttpPasarela().httpPasarela("127.0.0.1", port.ToString(), user, password, "127.0.0.1", pki.TsaXmlPort.ToString());

        Assert.NotNull(tunnel);
        string request = Convert.ToBase64String(Rfc3161TimestampRequest.CreateFromHash(SHA1.HashData(content), HashAlgorithmName.SHA1).Encode());
        string xml = "<RENTERIX-eTimeStamp><request>" + request + "</request></RENTERIX-eTimeStamp>";
        // Frames the request with its length as ten zero-padded digits: a 120-character message is
        // sent as 0000000120 followed by the message.
        tunnel.Send(Encoding.ASCII.GetBytes(xml.Length.ToString("D10") + xml));
        var answer = new MemoryStream();
        using (var stream = new NetworkStream(tunnel, true)) stream.CopyTo(answer);
        Assert.Contains("<response codigo_retorno=\"0\">", Encoding.ASCII.GetString(answer.ToArray()));

        Assert.Null(new HttpPasarela().httpPasarela("127.0.0.1", port.ToString(), user, "wrong", "127.0.0.1", pki.TsaXmlPort.ToString()));
    }

    [Fact]
    public void VerifiesTimestamps()
    {
        string token = Stamp(SHA1.HashData(content));
        var tsa = new TimeStampImp();

        Assert.Equal(1, tsa.VerifyTimeStamp(token, 2));
        Assert.Equal(pki.Tsa.Subject, tsa.GetSubject());
        byte[] changed = Convert.FromBase64String(token);
        // Flips the low bit of the tenth byte from the end, so the token no longer verifies.
        changed[^10] ^= 1;
        Assert.True(tsa.VerifyTimeStamp(Convert.ToBase64String(changed), 2) < 0);
        Assert.Equal(-101, tsa.VerifyTimeStamp("", 2));
        // Both an empty token and flag 5 with a valid token give -101.
        Assert.Equal(-101, tsa.VerifyTimeStamp(token, 5));
    }

    [Fact]
    public void SigningWithFlag2TakesTheTimeFromTheTsa()
    {
        string path = Path.Combine(dir, "content.bin"), xml = Path.Combine(dir, "doc.xml");
        File.WriteAllBytes(path, content);
        File.WriteAllText(xml, "<doc>timestamped</doc>");
        string hash = Convert.ToBase64String(SHA1.HashData(content));
        // Points TSA_HOST at a port found free, where nothing listens, so getting a time stamp
        // fails.
        string stopped = Pki.Config(("TSA_HOST", $"http://127.0.0.1:{Pki.FreePort()}/"));

        // With flag 2 each signing path needs a time stamp: against the running service all three
        // return 1, against the stopped one all return -1, and statistics record the attempt
        // either way.
        foreach (var (config, expected) in new[] { (TsaConfig(), 1), (stopped, -1) })
        {
            var signer = new SignerImp();
            signer.SetLDAPConf(config);
            signer.SetSigner(pki.SignerCN, "SHA1");
            signer.SetContentPath(path);
            string stadistics = null;
            Assert.Equal(expected, signer.Create(2, "", ref stadistics));
            Assert.Contains("CreateTimeStamp", stadistics);
            Assert.Equal(expected, signer.CreateSignHash(pki.SignerCN, "SHA1", hash, 2));
            Assert.Equal(expected, signer.CreateXMLDSign(xml, pki.SignerCN, 200, 2));
        }
    }

    [Fact]
    public void VerifierChecksTimestampsOverSignatureOrContent()
    {
        string path = Path.Combine(dir, "content.bin");
        File.WriteAllBytes(path, content);
        var signer = new SignerImp();
        signer.SetSigner(pki.SignerCN, "SHA1");
        signer.SetContentPath(path);
        Assert.Equal(1, signer.Create(4));
        string overSignature = Stamp(Convert.FromBase64String(signer.GetSignHash("SHA1")));

        // Method 1 accepts a token over the signature hash and method 2 a token over the content;
        // a token over unrelated data gives -107.
        foreach (var (token, method, expected) in new[] { (overSignature, 1, 1), (Stamp(SHA1.HashData(content)), 2, 1), (Stamp(SHA1.HashData(new byte[] { 7 })), 1, -107) })
        {
            var verifier = new Verifier();
            verifier.SetLDAPConf(TsaConfig());
            verifier.SetHeader(signer.GetPKCS7());
            verifier.SetContentPath(path);
            Assert.Equal(1, verifier.SetTimeStamp1(token));

            Assert.Equal(expected, verifier.Verify(2, method));
            var tsa = new TimeStampImp();
            tsa.VerifyTimeStamp(token, 4);
            // The verifier reports the same time and TSA subject that TimeStampImp reads from the
            // token, even when verification fails.
            Assert.Equal(tsa.GetTime(), verifier.GetTime());
            Assert.Equal(pki.Tsa.Subject, verifier.GetSubjectTimeStamp());
        }
    }

    public void Dispose() => Directory.Delete(dir, true);
}
