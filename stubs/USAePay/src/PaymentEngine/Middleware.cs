// Stand-in (not the vendor's SDK): the cloud terminal middleware client the MP200 driver uses to
// reach its terminal. No network: any non-empty device key names a paired stand-in terminal
// (Device), handed over asynchronously on a pool thread as the driver's waiting code expects.
using System;
using System.Threading;

namespace PaymentEngine
{
    public class Middleware
    {
        private readonly string _host;

        public Middleware(string apiKey, string pin, string host)
        {
            if (string.IsNullOrWhiteSpace(apiKey))
                throw new MiddlewareException("API key required");
            if (string.IsNullOrWhiteSpace(host))
                throw new MiddlewareException("Host required");
            _host = host;
        }

        /// <summary>Calls onLoaded with the terminal, or onError for an empty key, on another thread.</summary>
        public void LoadDeviceByKey(string deviceKey, Action<Device> onLoaded, Action<MiddlewareException> onError)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (string.IsNullOrWhiteSpace(deviceKey))
                    onError(new MiddlewareException("Device key not found on " + _host));
                else
                    onLoaded(Device.Paired(deviceKey));
            });
        }
    }
}
