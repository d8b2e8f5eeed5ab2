// Part of the terminal SDK stand-in (not the vendor's SDK): the connector CloverConnectorFactory
// hands out. It opens no socket or USB link; it "connects" to the in-process stand-in Terminal that
// the configuration names, pairs with it (network terminals), and passes each request on. Answers
// come back through the listeners on the calling thread, before the request method returns, except
// where the terminal waits for the POS (payment confirmation, signature check): those payments go on
// when AcceptPayment/RejectPayment or VerifySignatureRequest.Accept/Reject is called.
using System;
using System.Collections.Generic;
using com.clover.remotepay.sdk;
using com.clover.remotepay.transport;
using com.clover.sdk.v3.payments;

namespace CloverSdk.StandIn
{
    internal sealed class StandInConnector : ICloverConnector
    {
        private readonly CloverDeviceConfiguration _config;
        private readonly List<ICloverConnectorListener> _listeners = new List<ICloverConnectorListener>();
        private Terminal _terminal;

        internal StandInConnector(CloverDeviceConfiguration config)
        {
            _config = config;
        }

        public void AddCloverConnectorListener(ICloverConnectorListener connectorListener)
        {
            lock (_listeners)
            {
                if (connectorListener != null && !_listeners.Contains(connectorListener)) _listeners.Add(connectorListener);
            }
        }

        public void RemoveCloverConnectorListener(ICloverConnectorListener connectorListener)
        {
            lock (_listeners)
            {
                _listeners.Remove(connectorListener);
            }
        }

        /// <summary>Calls every listener registered now.</summary>
        internal void Notify(Action<ICloverConnectorListener> call)
        {
            ICloverConnectorListener[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }
            foreach (var listener in listeners)
            {
                call(listener);
            }
        }

        public void InitializeConnection()
        {
            var key = _config.TerminalKey;
            if (key == null)
            {
                // Nothing answers at that address.
                Notify(l => l.OnDeviceDisconnected());
                return;
            }

            var terminal = Terminal.For(key, _config.TerminalSerial);
            Notify(l => l.OnDeviceConnected());

            if (_config is PairingDeviceConfiguration pairing)
            {
                var token = terminal.CheckPairing(pairing.PairingAuthToken, _config.PosName, _config.RemoteApplicationId);
                if (token == null)
                {
                    // Unknown POS: the terminal shows a code; the clerk types it on the terminal,
                    // which then issues the token the POS keeps for next time.
                    var code = terminal.StartPairing();
                    pairing.PairingCode?.Invoke(code);
                    pairing.PairingState?.Invoke("AUTHENTICATING", code);
                    token = terminal.FinishPairing(code, _config.PosName, _config.RemoteApplicationId);
                    pairing.PairingAuthToken = token;
                    pairing.PairingSuccess?.Invoke(token);
                }
            }

            _terminal = terminal;
            Notify(l => l.OnDeviceReady(new MerchantInfo { Device = new DeviceInfo { Serial = terminal.Serial } }));
        }

        public void Dispose()
        {
            var terminal = _terminal;
            _terminal = null;
            if (terminal == null) return;

            // A payment this POS left waiting on the terminal is dropped with the connection.
            terminal.SessionEnded(this);
            Notify(l => l.OnDeviceDisconnected());
            lock (_listeners)
            {
                _listeners.Clear();
            }
        }

        /// <summary>Passes a request to the terminal; without a connection the listeners get a device
        /// error naming the request.</summary>
        private void Send(string request, Action<Terminal> act)
        {
            var terminal = _terminal;
            if (terminal == null)
            {
                Notify(l => l.OnDeviceError(new CloverDeviceErrorEvent { Message = request + ": the device is not connected" }));
                return;
            }
            act(terminal);
        }

        public void Sale(SaleRequest request) => Send(nameof(Sale), t => t.StartPayment(this, PaymentKind.Sale, request));

        public void Auth(AuthRequest request) => Send(nameof(Auth), t => t.StartPayment(this, PaymentKind.Auth, request));

        public void PreAuth(PreAuthRequest request) => Send(nameof(PreAuth), t => t.StartPayment(this, PaymentKind.PreAuth, request));

        public void CapturePreAuth(CapturePreAuthRequest request) => Send(nameof(CapturePreAuth), t => t.CapturePreAuth(this, request));

        public void TipAdjustAuth(TipAdjustAuthRequest request) => Send(nameof(TipAdjustAuth), t => t.TipAdjustAuth(this, request));

        public void VoidPayment(VoidPaymentRequest request) => Send(nameof(VoidPayment), t => t.VoidPayment(this, request));

        public void RefundPayment(RefundPaymentRequest request) => Send(nameof(RefundPayment), t => t.RefundPayment(this, request));

        public void ManualRefund(ManualRefundRequest request) => Send(nameof(ManualRefund), t => t.ManualRefund(this, request));

        public void VaultCard(int? cardEntryMethods) => Send(nameof(VaultCard), t => t.VaultCard(this));

        public void AcceptPayment(Payment payment) => Send(nameof(AcceptPayment), t => t.AcceptPayment(payment));

        public void RejectPayment(Payment payment, Challenge challenge) => Send(nameof(RejectPayment), t => t.RejectPayment(payment, challenge));

        public void ReadCardData(ReadCardDataRequest request) => Send(nameof(ReadCardData), t => t.ReadCardData(this));

        public void ResetDevice() => Send(nameof(ResetDevice), t => t.Reset(this));

        public void ShowWelcomeScreen() => Send(nameof(ShowWelcomeScreen), t => t.Show("Welcome"));

        public void ShowThankYouScreen() => Send(nameof(ShowThankYouScreen), t => t.Show("Thank you"));

        public void InvokeInputOption(InputOption io) => Send(nameof(InvokeInputOption), t =>
        {
            if (io?.keyPress == KeyPress.ESC) t.Cancel("Transaction cancelled");
        });

        public void StartCustomActivity(CustomActivityRequest request) => Send(nameof(StartCustomActivity), t => t.StartCustomActivity(this, request));

        public void RetrieveDeviceStatus(RetrieveDeviceStatusRequest request) => Send(nameof(RetrieveDeviceStatus), t => t.RetrieveDeviceStatus(this));

        public void RetrievePayment(RetrievePaymentRequest request) => Send(nameof(RetrievePayment), t => t.RetrievePayment(this, request.ExternalPaymentId));

        public void SetLogLevel(int logLevel) => Send(nameof(SetLogLevel), t => t.SetLogLevel(logLevel));
    }
}
