// Stand-in for the vendor's web servers: the command line of VendorProxy (see VendorProxy.cs).
//   dotnet run --project stubs/VendorServer -- --root DIR [--port N] [--ca FILE]
// --port 0 (the default) picks a free port. It prints the settings that the app's run needs, then
// one line a request, until it is stopped (Ctrl+C).
using VendorServer;

string root = null, caFile = null;
int port = 0;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--root": root = args[i + 1]; break;
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--ca": caFile = args[i + 1]; break;
    }
}
if (root == null)
{
    Console.Error.WriteLine("usage: VendorServer --root DIR [--port N] [--ca FILE]");
    return 2;
}
var server = new VendorProxy { Log = Console.WriteLine };
var (listeningPort, authorityFile) = server.Start(root, port, caFile);
Console.WriteLine("VendorServer serving " + server.Root + " on 127.0.0.1:" + listeningPort);
Console.WriteLine("HTTP_PROXY=http://127.0.0.1:" + listeningPort + " HTTPS_PROXY=http://127.0.0.1:" + listeningPort + " SSL_CERT_FILE=" + authorityFile);
await Task.Delay(Timeout.Infinite);
return 0;
