// Stand-in for the Android launcher: `dotnet run --project stubs/AndroidHost` starts the app and
// keeps it running WELMEBEX_RUN_SECONDS seconds after its first page shows (default 3; -1: until
// stopped), then stops it. `dotnet run --project stubs/AndroidHost -- TestConnectionActivity`
// starts that activity instead, as `adb shell am start -n` does.
using System;
using System.Threading;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host.Start(args.Length > 0 ? args[0] : null);
            var seconds = int.TryParse(Environment.GetEnvironmentVariable("WELMEBEX_RUN_SECONDS"), out var value) ? value : 3;
            Thread.Sleep(seconds < 0 ? Timeout.Infinite : seconds * 1000);
            Host.Stop();
            Console.WriteLine("STOPPED");
            // The process ends as Android kills it: with the threads that the app started.
            Environment.Exit(0);
            return 0;
        }
    }
}
