// Stand-in for a TSA (no served TSA server exists). It speaks the two protocols that TimeStampImp
// uses and hands every TimeStampReq to `openssl ts -reply`, the real TSA engine:
//   - RFC 3161 over HTTP: a POST of the DER TimeStampReq, answered with the DER TimeStampResp;
//   - the XML protocol over TCP: a 10-digit length, then
//     <RENTERIX-eTimeStamp ...><request>Base64 TimeStampReq</request></RENTERIX-eTimeStamp>,
//     answered with a 10-digit length and <response codigo_retorno="0">Base64 TimeStampResp</response>,
//     then the connection is closed.
// Start: dotnet run --project stubs/TsaServer -- TSA_CERT TSA_KEY [HTTP_PORT XML_PORT]
// It listens on 127.0.0.1 (port 0: any free port) and prints "http PORT" and "xml PORT".
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

if (args.Length != 2 && args.Length != 4)
{
    Console.Error.WriteLine("usage: TsaServer TSA_CERT TSA_KEY [HTTP_PORT XML_PORT]");
    return 2;
}
string cert = Path.GetFullPath(args[0]), key = Path.GetFullPath(args[1]);
string dir = Directory.CreateTempSubdirectory("tsa").FullName;
string config = Path.Combine(dir, "ts.cnf");
File.WriteAllText(Path.Combine(dir, "serial"), "01\n");
File.WriteAllText(config, $"""
    [ tsa ]
    default_tsa = tsa_config
    [ tsa_config ]
    serial = {dir}/serial
    signer_digest = sha256
    default_policy = 1.2.3.4.1
    digests = sha1, sha256, sha384, sha512
    accuracy = secs:1, millisecs:500
    ordering = yes
    tsa_name = yes
    ess_cert_id_chain = no
    """);
var openssl = new SemaphoreSlim(1);

var http = new TcpListener(IPAddress.Loopback, args.Length == 4 ? int.Parse(args[2]) : 0);
var xml = new TcpListener(IPAddress.Loopback, args.Length == 4 ? int.Parse(args[3]) : 0);
http.Start();
xml.Start();
Console.WriteLine("http " + ((IPEndPoint)http.LocalEndpoint).Port);
Console.WriteLine("xml " + ((IPEndPoint)xml.LocalEndpoint).Port);

await Task.WhenAll(Serve(http, Http), Serve(xml, Xml));
return 0;

async Task Serve(TcpListener listener, Func<NetworkStream, Task> handle)
{
    while (true)
    {
        TcpClient client = await listener.AcceptTcpClientAsync();
        _ = Task.Run(async () =>
        {
            using (client)
            {
                try { await handle(client.GetStream()); }
                catch (Exception e) { Console.Error.WriteLine(e.Message); }
            }
        });
    }
}

// RFC 3161 over HTTP.
async Task Http(NetworkStream stream)
{
    var header = new StringBuilder();
    while (!header.ToString().EndsWith("\r\n\r\n"))
    {
        int b = stream.ReadByte();
        if (b < 0) return;
        header.Append((char)b);
    }
    string headers = header.ToString();
    if (Regex.IsMatch(headers, @"^Expect:\s*100-continue", RegexOptions.IgnoreCase | RegexOptions.Multiline))
    {
        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
    }
    int length = int.Parse(Regex.Match(headers, @"^Content-Length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[1].Value);
    byte[] request = new byte[length];
    await stream.ReadExactlyAsync(request);
    byte[] response = await Reply(request);
    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/timestamp-reply\r\nContent-Length: "
        + response.Length + "\r\nConnection: close\r\n\r\n"));
    await stream.WriteAsync(response);
}

// The XML protocol over TCP.
async Task Xml(NetworkStream stream)
{
    byte[] length = new byte[10];
    await stream.ReadExactlyAsync(length);
    byte[] message = new byte[int.Parse(Encoding.ASCII.GetString(length))];
    await stream.ReadExactlyAsync(message);
    string request = Regex.Match(Encoding.Latin1.GetString(message), "<request>([^<]*)</request>").Groups[1].Value;
    string answer = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><RENTERIX-eTimeStamp><response codigo_retorno=\"0\">"
        + Convert.ToBase64String(await Reply(Convert.FromBase64String(request))) + "</response></RENTERIX-eTimeStamp>";
    await stream.WriteAsync(Encoding.ASCII.GetBytes(answer.Length.ToString("D10") + answer));
}

// openssl ts -reply makes the TimeStampResp, a granted or a rejected one.
async Task<byte[]> Reply(byte[] request)
{
    await openssl.WaitAsync();
    try
    {
        string query = Path.Combine(dir, "query.tsq"), reply = Path.Combine(dir, "reply.tsr");
        File.WriteAllBytes(query, request);
        File.Delete(reply);
        var start = new ProcessStartInfo("openssl", ["ts", "-reply", "-config", config, "-queryfile", query,
            "-signer", cert, "-inkey", key, "-out", reply]) { RedirectStandardError = true, RedirectStandardOutput = true };
        using Process process = Process.Start(start);
        string errors = await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (!File.Exists(reply)) throw new InvalidOperationException("openssl ts -reply: " + errors);
        return File.ReadAllBytes(reply);
    }
    finally
    {
        openssl.Release();
    }
}
