using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Security.Tests;

/// <summary>
/// The hosts the jobs talk to, started on 127.0.0.1 when a test first needs them and stopped at
/// the end: the TSA stand-in (stubs/TsaServer, over openssl ts), openssl's OCSP responder, chronyd
/// and tinyproxy.
/// </summary>
public sealed partial class Pki
{
    readonly List<Process> hosts = new();
    int tsaHttpPort, tsaXmlPort;

    public string TsaUrl => $"http://127.0.0.1:{TsaHttpPort}/";
    public int TsaHttpPort { get { StartTsa(); return tsaHttpPort; } }
    public int TsaXmlPort { get { StartTsa(); return tsaXmlPort; } }

    void StartTsa()
    {
        if (tsaHttpPort != 0) return;
        string server = Path.Combine(AppContext.BaseDirectory, "TsaServer.dll");
        Process tsa = Start("dotnet", server, PemPath("tsa.crt"), PemPath("tsa.key"));
        tsaHttpPort = int.Parse(tsa.StandardOutput.ReadLine().Split(' ')[1]);
        tsaXmlPort = int.Parse(tsa.StandardOutput.ReadLine().Split(' ')[1]);
    }

    Process Start(string program, params string[] arguments)
    {
        var start = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
        Process process = Process.Start(start);
        hosts.Add(process);
        return process;
    }

    void StopHosts()
    {
        ocsp?.Stop();
        foreach (Process host in hosts)
        {
            host.Kill(true);
            host.WaitForExit();
        }
    }

    (int, string, string) proxy;

    /// <summary>
    /// tinyproxy, an HTTP CONNECT proxy with basic authentication: its port, user and password.
    /// </summary>
    public (int Port, string User, string Password) Proxy
    {
        get
        {
            if (proxy.Item1 == 0)
            {
                int port = FreePort();
                string config = PemPath("tinyproxy.conf");
                File.WriteAllText(config, $"Port {port}\nListen 127.0.0.1\nTimeout 30\nMaxClients 10\nAllow 127.0.0.1\nBasicAuth tester secret\n");
                Start("tinyproxy", "-d", "-c", config);
                WaitForPort(port);
                proxy = (port, "tester", "secret");
            }
            return proxy;
        }
    }

    static void WaitForPort(int port)
    {
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        Assert.Fail("nothing listens on port " + port);
    }

    /// <summary>
    /// When the revoked signer was revoked (keyCompromise), to the second. The date lies ahead, so that a timestamp of now is before it.
    /// </summary>
    public readonly DateTime RevokedAt = DateTime.UtcNow.AddDays(1).AddTicks(-(DateTime.UtcNow.Ticks % TimeSpan.TicksPerSecond));

    /// <summary>
    /// The responder's index.txt: the signers and the TSA valid, the revoked signer revoked.
    /// </summary>
    string OcspIndex()
    {
        string index = PemPath("index.txt");
        if (!File.Exists(index))
        {
            static string Line(X509Certificate2 cert, string status, string revoked) =>
                $"{status}\t{cert.NotAfter.ToUniversalTime():yyMMddHHmmss}Z\t{revoked}\t{cert.SerialNumber}\tunknown\t/CN={cert.GetNameInfo(X509NameType.SimpleName, false)}\n";
            File.WriteAllText(index, Line(Signer, "V", "") + Line(Qualified, "V", "") + Line(Tsa, "V", "") + Line(Revoked, "R", $"{RevokedAt:yyMMddHHmmss}Z,keyCompromise"));
        }
        return index;
    }

    HttpListener ocsp;

    /// <summary>
    /// The PEM files (NAME.crt, NAME.key) the responder signs with.
    /// </summary>
    public string OcspSigner = "ca";

    /// <summary>
    /// openssl's OCSP responder over the index, signing with the root. openssl 3.0 binds its own
    /// responder (-port) to every interface, so the requests come in here, on 127.0.0.1, and each
    /// is answered by openssl ocsp -reqin/-respout.
    /// </summary>
    public string OcspUrl
    {
        get
        {
            if (ocsp == null)
            {
                ocsp = new HttpListener();
                ocsp.Prefixes.Add($"http://127.0.0.1:{FreePort()}/");
                ocsp.Start();
                Task.Run(async () =>
                {
                    while (ocsp.IsListening)
                    {
                        HttpListenerContext context = await ocsp.GetContextAsync();
                        var request = new MemoryStream();
                        context.Request.InputStream.CopyTo(request);
                        byte[] response = OcspRespond(request.ToArray());
                        context.Response.ContentType = "application/ocsp-response";
                        context.Response.OutputStream.Write(response);
                        context.Response.Close();
                    }
                });
            }
            return ocsp.Prefixes.First();
        }
    }

    bool sntp;

    /// <summary>
    /// chronyd serving its local clock by SNTP on 127.0.0.1:123.
    /// </summary>
    public string SntpServer
    {
        get
        {
            if (!sntp)
            {
                string config = PemPath("chrony.conf");
                File.WriteAllText(config, $"local stratum 10\nallow 127.0.0.1\nbindaddress 127.0.0.1\nport 123\ncmdport 0\npidfile {PemPath("chronyd.pid")}\n");
                Start("chronyd", "-x", "-d", "-u", "root", "-f", config);
                using var client = new UdpClient("127.0.0.1", 123);
                client.Client.ReceiveTimeout = 200;
                byte[] request = new byte[48];
                request[0] = 0x1B;
                for (int i = 0; !sntp && i < 50; i++)
                {
                    client.Send(request);
                    try { IPEndPoint from = null; sntp = client.Receive(ref from).Length == 48; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                Assert.True(sntp, "chronyd does not answer");
            }
            return "127.0.0.1";
        }
    }

    /// <summary>
    /// The OCSP response of openssl's responder for a certificate file of the PKI's folder.
    /// </summary>
    public byte[] OcspResponse(string certFile)
    {
        Openssl("ocsp", "-issuer", "ca.crt", "-cert", certFile, "-reqout", "request.der");
        return OcspRespond(File.ReadAllBytes(PemPath("request.der")));
    }

    byte[] OcspRespond(byte[] request)
    {
        lock (hosts)
        {
            File.WriteAllBytes(PemPath("query.der"), request);
            Openssl("ocsp", "-index", OcspIndex(), "-rsigner", OcspSigner + ".crt", "-rkey", OcspSigner + ".key", "-CA", "ca.crt", "-ndays", "1",
                "-reqin", "query.der", "-respout", "answer.der");
            return File.ReadAllBytes(PemPath("answer.der"));
        }
    }

    /// <summary>
    /// Runs openssl in the PKI's folder and fails the test when it fails.
    /// </summary>
    public void Openssl(params string[] arguments)
    {
        using Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = Dir, RedirectStandardError = true });
        string errors = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, errors);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The connection configuration the library reads, with the elements given.
    /// </summary>
    public static string Config(params (string Name, string Value)[] elements)
    {
        return "<ORGANIZATION>" + string.Concat(elements.Select(e => $"<{e.Name}>{e.Value}</{e.Name}>")) + "</ORGANIZATION>";
    }
}
