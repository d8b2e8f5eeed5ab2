// Stand-in for the configuration web service (BRITETECConfigServer), not the real service: a local
// SOAP service that lets Setup's Download Settings run against 127.0.0.1.
using System;
using System.Configuration;
using System.Threading;

namespace ConfigService
{
    public static class Program
    {
        /// <summary>Usage: ConfigService.exe [port]. Without an argument the port is App.config "Port".</summary>
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(ConfigurationManager.AppSettings["Port"] ?? "8813");
            var host = new ConfigServiceHost();
            host.Start(port);
            Console.WriteLine("Configuration service stand-in listening on " + host.Url + " (Ctrl+C to stop)");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            host.Stop();
            return 0;
        }
    }
}
