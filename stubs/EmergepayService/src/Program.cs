// Stand-in for the Emergepay REST gateway (not the real service): a local HTTP service that lets
// 012_EmergepayIntegration run against 127.0.0.1.
using System;
using System.Configuration;
using System.Threading;

namespace EmergepayService
{
    public static class Program
    {
        /// <summary>
        /// Usage: EmergepayService.exe [port [token]]. Without arguments the port and the accepted
        /// bearer token come from App.config ("Port", "Token").
        /// </summary>
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(ConfigurationManager.AppSettings["Port"] ?? "8812");
            var host = new EmergepayServiceHost(args.Length > 1 ? args[1] : null);
            host.Start(port);
            Console.WriteLine("Emergepay stand-in listening on " + host.BaseUrl + " (Ctrl+C to stop)");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            host.Stop();
            return 0;
        }
    }
}
