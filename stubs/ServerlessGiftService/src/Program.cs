// Stand-in for the serverless gift-card service (not the real service): a local HTTP service that
// lets ServerlessGiftIntegration.ServerlessGift run against 127.0.0.1.
using System;
using System.Configuration;
using System.Threading;

namespace ServerlessGiftService
{
    public static class Program
    {
        /// <summary>
        /// Usage: ServerlessGiftService.exe [port [token]]. Without arguments the port and the accepted
        /// bearer token come from App.config ("Port", "AuthToken").
        /// </summary>
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(ConfigurationManager.AppSettings["Port"] ?? "8814");
            var host = new ServerlessGiftServiceHost(args.Length > 1 ? args[1] : null);
            host.Start(port);
            Console.WriteLine("Serverless gift stand-in listening on " + host.BaseUrl + " (Ctrl+C to stop)");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            host.Stop();
            return 0;
        }
    }
}
