// Stand-in for the TSL transaction-reporting service (not the real service): starts
// TslServiceHost on the port given as the first argument, else App.config appSettings "Port", and
// runs until Ctrl+C or until the process is ended.
using System;
using System.Configuration;
using System.Threading;

namespace TslService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var text = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"];
            if (!int.TryParse(text, out var port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("Usage: TslService.exe [port]   (or set appSettings Port in TslService.exe.config)");
                return 2;
            }

            var host = new TslServiceHost();
            host.Start(port);
            Console.WriteLine($"TSL stand-in listening on http://127.0.0.1:{port}/ and http://localhost:{port}/");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            host.Stop();
            return 0;
        }
    }
}
