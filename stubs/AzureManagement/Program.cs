// Stands in for the Azure Service Management endpoint: command-line start of the stand-in server.
// Usage: AzureManagement [port|0] [state.json]; prints the base URL on the first line and serves until stopped.
using System;
using System.Threading;

namespace AzureManagement
{
    static class Program
    {
        static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = AzureManagementServer.Start(args.Length > 1 ? args[1] : null, port))
            {
                server.Log = Console.Error;
                Console.WriteLine(server.BaseUrl);
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
                done.Wait();
            }
            return 0;
        }
    }
}
