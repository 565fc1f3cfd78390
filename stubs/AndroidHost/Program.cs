// Stand-in for the Android launcher: `dotnet run --project stubs/AndroidHost` starts the app and
// keeps it running WELMEBEX_RUN_SECONDS seconds after its first page shows (default 3; -1: until
// stopped), then stops it.
using System;
using System.Threading;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main()
        {
            Host.Start();
            var seconds = int.TryParse(Environment.GetEnvironmentVariable("WELMEBEX_RUN_SECONDS"), out var value) ? value : 3;
            Thread.Sleep(seconds < 0 ? Timeout.Infinite : seconds * 1000);
            Host.Stop();
            Console.WriteLine("STOPPED");
            return 0;
        }
    }
}
