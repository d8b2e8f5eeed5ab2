// Stand-in for the terminal SDK's transport types (com.clover.remotepay.transport), not the vendor's
// SDK: connection settings, key presses, payment challenges, signatures, card data and a few request
// forms, with only the members the Clover driver (001) uses. No socket or USB link is opened: the
// connector built from these settings talks to an in-process stand-in terminal (CloverSdk.StandIn).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace com.clover.remotepay.transport
{
    /// <summary>How to reach a terminal; handed to CloverConnectorFactory.</summary>
    public abstract class CloverDeviceConfiguration
    {
        internal string RemoteApplicationId { get; set; }
        internal string PosName { get; set; }

        /// <summary>The key that names one terminal, or null when the settings cannot reach any.</summary>
        internal abstract string TerminalKey { get; }

        /// <summary>The serial the terminal reports, worked out from how it is reached.</summary>
        internal abstract string TerminalSerial { get; }
    }

    /// <summary>A connection that must be paired before use; pairing reports through these handlers.</summary>
    public abstract class PairingDeviceConfiguration : CloverDeviceConfiguration
    {
        public delegate void OnPairingCodeHandler(string pairingCode);

        public delegate void OnPairingSuccessHandler(string authToken);

        public delegate void OnPairingStateHandler(string state, string message);

        internal string PairingAuthToken { get; set; }
        internal OnPairingCodeHandler PairingCode { get; set; }
        internal OnPairingSuccessHandler PairingSuccess { get; set; }
        internal OnPairingStateHandler PairingState { get; set; }
    }

    /// <summary>A terminal on the network, reached at endpoint ws(s)://host:port/path.</summary>
    public class WebSocketCloverDeviceConfiguration : PairingDeviceConfiguration
    {
        private readonly Uri _endpoint;

        public WebSocketCloverDeviceConfiguration(string endpoint, string remoteApplicationID, bool enableLogging,
            int pingSleepSeconds, string posName, string serialNumber, string pairingAuthToken,
            OnPairingCodeHandler pairingCodeHandler, OnPairingSuccessHandler pairingSuccessHandler,
            OnPairingStateHandler pairingStateHandler)
        {
            RemoteApplicationId = remoteApplicationID;
            PosName = posName;
            PairingAuthToken = pairingAuthToken;
            PairingCode = pairingCodeHandler;
            PairingSuccess = pairingSuccessHandler;
            PairingState = pairingStateHandler;

            // Only a ws/wss address with a host and a port reaches a terminal.
            if (Uri.TryCreate(endpoint ?? string.Empty, UriKind.Absolute, out var uri) &&
                (uri.Scheme == "ws" || uri.Scheme == "wss") && !string.IsNullOrEmpty(uri.Host) && uri.Port > 0)
            {
                _endpoint = uri;
            }
        }

        internal override string TerminalKey =>
            _endpoint == null ? null : ("net:" + _endpoint.Host + ":" + _endpoint.Port).ToLowerInvariant();

        internal override string TerminalSerial
        {
            get
            {
                // A terminal reached by name ("Clover-<SN>.local.") carries its serial in that name.
                const string prefix = "clover-", suffix = ".local";
                var host = _endpoint?.Host.TrimEnd('.') ?? string.Empty;
                if (host.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                    host.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) && host.Length > prefix.Length + suffix.Length)
                {
                    return host.Substring(prefix.Length, host.Length - prefix.Length - suffix.Length).ToUpperInvariant();
                }
                return null;
            }
        }
    }

    /// <summary>A terminal attached by USB; a null device id means the one attached terminal.</summary>
    public class USBCloverDeviceConfiguration : CloverDeviceConfiguration
    {
        private readonly string _deviceId;

        public USBCloverDeviceConfiguration(string deviceId, string remoteApplicationID, string posName,
            string serialNumber, bool enableLogging, int pingSleepSeconds, bool useLegacyUsbTransport)
        {
            _deviceId = deviceId;
            RemoteApplicationId = remoteApplicationID;
            PosName = posName;
        }

        internal override string TerminalKey => "usb:" + (string.IsNullOrEmpty(_deviceId) ? "attached" : _deviceId.ToLowerInvariant());

        internal override string TerminalSerial => null;
    }

    /// <summary>A key the POS presses on the terminal's behalf.</summary>
    public class InputOption
    {
        public KeyPress keyPress;
        public string description;
    }

    public enum KeyPress
    {
        ESC
    }

    /// <summary>Why the terminal asks the POS to confirm a payment.</summary>
    public class Challenge
    {
        public ChallengeType type;
        public string message;
    }

    public enum ChallengeType
    {
        DUPLICATE_CHALLENGE,
        OFFLINE_CHALLENGE
    }

    /// <summary>A signature as strokes of points, in a width x height box.</summary>
    public class Signature2
    {
        public int width;
        public int height;
        public List<Stroke> strokes = new List<Stroke>();

        public class Stroke
        {
            public List<Point> points = new List<Point>();
        }

        public class Point
        {
            public int x;
            public int y;
        }
    }

    /// <summary>What a card read gave: tracks, their masked forms, or a typed PAN.</summary>
    public class CardData
    {
        public string Track1;
        public string Track2;
        public string MaskedTrack1;
        public string MaskedTrack2;
        public string Pan;
    }

    public class RetrieveDeviceStatusRequest
    {
        public RetrieveDeviceStatusRequest(bool sendLastMessage)
        {
        }
    }

    /// <summary>Looks a payment up by the external id it was taken with.</summary>
    public class RetrievePaymentRequest
    {
        public RetrievePaymentRequest(string externalPaymentId)
        {
            ExternalPaymentId = externalPaymentId;
        }

        internal string ExternalPaymentId { get; }
    }

    public class TipAddedMessage
    {
    }

    public static class JsonUtils
    {
        /// <summary>Reads JSON whose names match T's members.</summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
