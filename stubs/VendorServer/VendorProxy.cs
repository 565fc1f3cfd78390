// Stand-in for the vendor's web servers: the *.example hosts that the app's code names, which no one
// can reach. VendorProxy is an HTTP proxy on 127.0.0.1 that serves files from a folder for ANY host.
// No host name is ever resolved or contacted: nothing leaves the machine.
//
//   URL -> file:   http(s)://HOST[:port]/PATH[?query]  ->  <root>/HOST/PATH
//                  (HOST as Uri gives it, lower case; PATH unescaped; port and query dropped)
//   A missing file, or any method but GET, gives 404. One request a connection, Connection: close.
//
// The app reaches it through HTTP_PROXY / HTTPS_PROXY, which HttpClient honours:
//   - http:  the absolute-form request "GET http://host/path HTTP/1.1" is served directly.
//   - https: "CONNECT host:443" is answered 200, then TLS is terminated with a leaf certificate for
//     that host, signed by a CA made once per process and written as PEM to CaFile. The run trusts
//     that file through SSL_CERT_FILE.
// HttpClient reads HTTP_PROXY/HTTPS_PROXY once per process (HttpClient.DefaultProxy), and .NET reads
// SSL_CERT_FILE (with the C library's getenv) when it first loads its trust store, at the first TLS use
// or X509Chain build. So a test that starts the server in-process calls SetProcessEnvironment before
// any of these; a later change is not seen.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace VendorServer;

public class VendorProxy
{
    static readonly Lazy<X509Certificate2> Authority = new Lazy<X509Certificate2>(CreateAuthority);
    readonly ConcurrentDictionary<string, X509Certificate2> _leafCertificates = new ConcurrentDictionary<string, X509Certificate2>();
    TcpListener _listener;

    /// <summary>The folder served; it may be changed while the server runs.</summary>
    public string Root { get; set; }
    public int Port { get; private set; }
    public string CaFile { get; private set; }
    /// <summary>Called with one line for each request served, when set.</summary>
    public Action<string> Log { get; set; }

    /// <summary>
    /// Starts listening on 127.0.0.1:port (0 picks a free port) and writes the CA as PEM to caFile
    /// (default: a file in the temp folder). Returns the port and the CA file.
    /// </summary>
    public (int Port, string CaFile) Start(string root, int port = 0, string caFile = null)
    {
        Root = Path.GetFullPath(root);
        CaFile = Path.GetFullPath(caFile ?? Path.Combine(Path.GetTempPath(), "VendorServer-ca-" + Environment.ProcessId + ".pem"));
        File.WriteAllText(CaFile, Authority.Value.ExportCertificatePem() + "\n");
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptLoop(_listener);
        return (Port, CaFile);
    }

    /// <summary>Stops listening; later connections are refused. Start may be called again with the same port.</summary>
    public void Stop()
    {
        _listener?.Stop();
        _listener = null;
    }

    /// <summary>
    /// Points this process's HttpClient at the server: HTTP_PROXY, HTTPS_PROXY (both cases, since
    /// .NET prefers the lower-case ones) and SSL_CERT_FILE. Call it before the first HttpClient use.
    /// Each is set in the native environment too: .NET's Linux trust store reads SSL_CERT_FILE with
    /// the C library's getenv, which Environment.SetEnvironmentVariable does not reach.
    /// </summary>
    public void SetProcessEnvironment()
    {
        foreach (var name in new[] { "HTTP_PROXY", "HTTPS_PROXY", "http_proxy", "https_proxy", "SSL_CERT_FILE" })
        {
            var value = name == "SSL_CERT_FILE" ? CaFile : "http://127.0.0.1:" + Port;
            Environment.SetEnvironmentVariable(name, value);
            setenv(name, value, 1);
        }
    }

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    async Task AcceptLoop(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }
            _ = Serve(client);
        }
    }

    async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                var (method, target, host) = await ReadRequest(stream);
                if (method == "CONNECT")
                {
                    var connectHost = target.Split(':')[0];
                    await WriteAscii(stream, "HTTP/1.1 200 Connection Established\r\n\r\n");
                    var tls = new SslStream(stream);
                    await tls.AuthenticateAsServerAsync(LeafCertificate(connectHost));
                    stream = tls;
                    (method, target, host) = await ReadRequest(stream);
                    target = "https://" + connectHost + target;
                }
                else if (target.StartsWith("/"))
                {
                    target = "http://" + host + target;
                }
                await Respond(stream, method, target);
                if (stream is SslStream sslStream)
                {
                    await sslStream.ShutdownAsync();
                }
            }
            catch (Exception exception)
            {
                Log?.Invoke("VendorServer: " + exception.GetType().Name + ": " + exception.Message);
            }
        }
    }

    async Task Respond(Stream stream, string method, string url)
    {
        var file = VendorFiles.PathFor(Root, url);
        var found = method == "GET" && File.Exists(file);
        var body = found ? await File.ReadAllBytesAsync(file) : Encoding.ASCII.GetBytes("Not Found\n");
        Log?.Invoke("VendorServer: " + method + " " + url + " -> " + (found ? file : "404"));
        await WriteAscii(stream, "HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
        await stream.WriteAsync(body);
        await stream.FlushAsync();
    }

    /// <summary>Reads the request line and headers (byte by byte, so nothing after them is consumed).</summary>
    static async Task<(string Method, string Target, string Host)> ReadRequest(Stream stream)
    {
        var lines = new List<string>();
        var line = new StringBuilder();
        var buffer = new byte[1];
        while (await stream.ReadAsync(buffer) == 1)
        {
            if (buffer[0] != '\n')
            {
                line.Append((char)buffer[0]);
                continue;
            }
            var text = line.ToString().TrimEnd('\r');
            line.Clear();
            if (text.Length == 0)
            {
                break;
            }
            lines.Add(text);
        }
        if (lines.Count == 0)
        {
            throw new EndOfStreamException("connection closed before a request");
        }
        var parts = lines[0].Split(' ');
        var host = lines.Where(l => l.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(5).Trim()).FirstOrDefault();
        return (parts[0], parts[1], host);
    }

    static Task WriteAscii(Stream stream, string text)
    {
        return stream.WriteAsync(Encoding.ASCII.GetBytes(text)).AsTask();
    }

    X509Certificate2 LeafCertificate(string host)
    {
        return _leafCertificates.GetOrAdd(host, name =>
        {
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256);
            var alternativeNames = new SubjectAlternativeNameBuilder();
            alternativeNames.AddDnsName(name);
            request.CertificateExtensions.Add(alternativeNames.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(Authority.Value, true, false));
            var serialNumber = RandomNumberGenerator.GetBytes(16);
            serialNumber[0] &= 0x7f;
            using (var certificate = request.Create(Authority.Value, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serialNumber))
            {
                return certificate.CopyWithPrivateKey(key);
            }
        });
    }

    static X509Certificate2 CreateAuthority()
    {
        var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=VendorServer test CA", key, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
    }
}
