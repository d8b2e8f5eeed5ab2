// Stand-in for the VTS version-tracking service: starts VtsServiceHost and waits.
using System;
using System.Configuration;
using System.Threading;

namespace VtsService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"]);
            var host = new VtsServiceHost();
            host.Start(port);
            Console.WriteLine("VTS stand-in listening on " + host.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
