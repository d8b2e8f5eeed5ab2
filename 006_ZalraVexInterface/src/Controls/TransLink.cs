using System.Collections.Generic;

namespace ZalraVex.Interface
{
    /// <summary>A PIN pad model the TransLink IP device can drive.</summary>
    public class TransLinkPinpadInfo
    {
        public string Name { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>Lists the PIN pad models a TransLink device can drive.</summary>
    public interface ITransLinkPinpadManager
    {
        IEnumerable<TransLinkPinpadInfo> GetAvailablePinpads();
    }

    /// <summary>
    /// The PIN pad models the TransLink IP device supports, offered in the TransLink settings
    /// panel; the chosen name is stored in the TransLink element's Pinpad attribute.
    /// </summary>
    public class TransLinkPinpadManager : ITransLinkPinpadManager
    {
        private static readonly string[] Pinpads = { "Ingenico iPP320", "Ingenico iSC250", "VeriFone Vx805", "VeriFone Vx820" };

        public IEnumerable<TransLinkPinpadInfo> GetAvailablePinpads()
        {
            foreach (var name in Pinpads) yield return new TransLinkPinpadInfo { Name = name };
        }
    }

    /// <summary>An IP card device (TransLink) registered for a location.</summary>
    public class IpDevice
    {
        /// <summary>0 means no device.</summary>
        public long ID { get; set; }
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? IPAddress : Name;
    }

    /// <summary>The location's IP devices and which one a computer uses, as the VTS service keeps them.</summary>
    public interface IIpDeviceRequests
    {
        IEnumerable<IpDevice> GetIpDevicesForLocation(string locationId);
        IpDevice GetIpDeviceForComputer(string computerId);
        void SetDeviceForComputer(string computerId, long deviceId);
    }
}
