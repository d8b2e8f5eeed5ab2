// Stand-in (not the vendor's SDK): a paired cloud card terminal. One instance per device key, kept
// for the process. StartTransaction hands back a pending PaymentRequest that the "customer"
// completes shortly after on another thread (see PaymentRequest).
using System;
using System.Collections.Generic;

namespace PaymentEngine
{
    public class Device
    {
        private static readonly Dictionary<string, Device> ByKey = new Dictionary<string, Device>();

        private Device(string deviceKey)
        {
            // Name and serial are worked out from the key, so the same key gives the same terminal.
            uint hash = 2166136261;
            foreach (var c in deviceKey) hash = (hash ^ c) * 16777619;
            Name = "Terminal " + (deviceKey.Length > 4 ? deviceKey.Substring(deviceKey.Length - 4) : deviceKey);
            Details = new DeviceDetails { Serial = hash.ToString("D10") };
            Settings = new DeviceSettings();
        }

        public string Name { get; }
        public DeviceDetails Details { get; }
        public DeviceSettings Settings { get; }

        internal static Device Paired(string deviceKey)
        {
            lock (ByKey)
            {
                if (!ByKey.TryGetValue(deviceKey, out var device))
                    ByKey[deviceKey] = device = new Device(deviceKey);
                return device;
            }
        }

        public PaymentRequest StartTransaction(TransactionRequest request, Action<string, TransactionResult> onComplete, Action<string> onUpdate)
        {
            var pending = new PaymentRequest(request, onComplete, onUpdate);
            pending.Start();
            return pending;
        }
    }

    public class DeviceDetails
    {
        public string Serial { get; internal set; }
    }

    public class DeviceSettings
    {
        /// <summary>Seconds the terminal waits for the customer; kept only.</summary>
        public int Timeout { get; set; }
    }
}
