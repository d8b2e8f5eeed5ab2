using System.Collections.Generic;

namespace ZalraVex.Interface
{
    /// <summary>A PIN pad model the TransLink IP device can drive.</summary>
    public class TransLinkPinpadInfo
    {
        public string Name { get; set; }
        /// <summary>True when the pad has a screen the customer can sign on.</summary>
        public bool SignatureCapabable { get; set; }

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
        // The pad models, and whether each can capture a signature (the iSC250 and Vx820 have a
        // signature screen; the iPP320 and Vx805 only a keypad and a text display).
        private static readonly (string Name, bool Signature)[] Pinpads =
        {
            ("Ingenico iPP320", false), ("Ingenico iSC250", true), ("VeriFone Vx805", false), ("VeriFone Vx820", true)
        };

        public IEnumerable<TransLinkPinpadInfo> GetAvailablePinpads()
        {
            foreach (var pad in Pinpads) yield return new TransLinkPinpadInfo { Name = pad.Name, SignatureCapabable = pad.Signature };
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

    /// <summary>The TransLink IP device's driver (ZalraVex.TransLink.dll): which device it talks to.</summary>
    public interface IIpDevice : IDevice
    {
        void SetDeviceInformation(IpDevice device);
    }

    /// <summary>TransLink's names for transactions.</summary>
    public static class TransLink
    {
        /// <summary>
        /// The EI transaction type of a TransLink command (Sale, Return, Void, Auth, Force, AddTip;
        /// case ignored), debit when the card type says so: for example ("Sale", "Debit") gives
        /// DebitSale. A command it does not know is returned as it is.
        /// </summary>
        public static string FromTranLinkCommandToTransactionType(string command, string cardType)
        {
            var debit = (cardType ?? "").Trim().Equals("Debit", System.StringComparison.OrdinalIgnoreCase);
            switch ((command ?? "").Trim().ToLowerInvariant())
            {
                case "sale": return debit ? "DebitSale" : "CreditSale";
                case "return": return debit ? "DebitReturn" : "CreditReturn";
                case "void": return "Void";
                case "auth": return "CreditAuth";
                case "force": return "CreditForce";
                case "addtip": return "CreditAddTip";
                default: return command;
            }
        }
    }

    /// <summary>The location's IP devices and which one a computer uses, as the VTS service keeps them.</summary>
    public interface IIpDeviceRequests
    {
        IEnumerable<IpDevice> GetIpDevicesForLocation(string locationId);
        IpDevice GetIpDeviceForComputer(string computerId);
        void SetDeviceForComputer(string computerId, long deviceId);
    }
}
