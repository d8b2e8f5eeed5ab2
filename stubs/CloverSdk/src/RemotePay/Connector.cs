// Stand-in for the terminal SDK's connector contracts (com.clover.remotepay.sdk), not the vendor's
// SDK. The POS sends requests through ICloverConnector; the terminal answers through the
// ICloverConnectorListener callbacks. CloverConnectorFactory hands out a connector to the
// in-process stand-in terminal (CloverSdk.StandIn), which answers on the caller's thread.
using System;
using System.Security.Cryptography;
using System.Text;
using com.clover.remotepay.transport;
using com.clover.sdk.v3.payments;

namespace com.clover.remotepay.sdk
{
    /// <summary>
    /// This stub declares only some of the SDK connector's operations; the SDK's interface has
    /// more, such as Closeout.
    /// </summary>
    public interface ICloverConnector : IDisposable
    {
        void InitializeConnection();
        void AddCloverConnectorListener(ICloverConnectorListener connectorListener);
        void RemoveCloverConnectorListener(ICloverConnectorListener connectorListener);
        void Sale(SaleRequest request);
        void Auth(AuthRequest request);
        void PreAuth(PreAuthRequest request);
        void CapturePreAuth(CapturePreAuthRequest request);
        void TipAdjustAuth(TipAdjustAuthRequest request);
        void VoidPayment(VoidPaymentRequest request);
        void RefundPayment(RefundPaymentRequest request);
        void ManualRefund(ManualRefundRequest request);
        void VaultCard(int? cardEntryMethods);
        void AcceptPayment(Payment payment);
        void RejectPayment(Payment payment, Challenge challenge);
        void ReadCardData(ReadCardDataRequest request);
        void ResetDevice();
        void ShowWelcomeScreen();
        void ShowThankYouScreen();
        void InvokeInputOption(InputOption io);
        void StartCustomActivity(CustomActivityRequest request);
        void RetrieveDeviceStatus(RetrieveDeviceStatusRequest request);
        void RetrievePayment(RetrievePaymentRequest request);
        void SetLogLevel(int logLevel);
    }

    public interface ICloverConnectorListener
    {
        void OnDeviceActivityStart(CloverDeviceEvent deviceEvent);
        void OnDeviceActivityEnd(CloverDeviceEvent deviceEvent);
        void OnDeviceError(CloverDeviceErrorEvent deviceErrorEvent);
        void OnPreAuthResponse(PreAuthResponse response);
        void OnAuthResponse(AuthResponse response);
        void OnTipAdjustAuthResponse(TipAdjustAuthResponse response);
        void OnCapturePreAuthResponse(CapturePreAuthResponse response);
        void OnVerifySignatureRequest(VerifySignatureRequest request);
        void OnConfirmPaymentRequest(ConfirmPaymentRequest request);
        void OnCloseoutResponse(CloseoutResponse response);
        void OnSaleResponse(SaleResponse response);
        void OnManualRefundResponse(ManualRefundResponse response);
        void OnRefundPaymentResponse(RefundPaymentResponse response);
        void OnVoidPaymentRefundResponse(VoidPaymentRefundResponse response);
        void OnTipAdded(TipAddedMessage message);
        void OnVoidPaymentResponse(VoidPaymentResponse response);
        void OnDeviceConnected();
        void OnDeviceReady(MerchantInfo merchantInfo);
        void OnDeviceDisconnected();
        void OnVaultCardResponse(VaultCardResponse response);
        void OnRetrievePendingPaymentsResponse(RetrievePendingPaymentsResponse response);
        void OnReadCardDataResponse(ReadCardDataResponse response);
        void OnPrintManualRefundReceipt(PrintManualRefundReceiptMessage message);
        void OnPrintManualRefundDeclineReceipt(PrintManualRefundDeclineReceiptMessage message);
        void OnPrintPaymentReceipt(PrintPaymentReceiptMessage message);
        void OnPrintPaymentDeclineReceipt(PrintPaymentDeclineReceiptMessage message);
        void OnPrintPaymentMerchantCopyReceipt(PrintPaymentMerchantCopyReceiptMessage message);
        void OnPrintRefundPaymentReceipt(PrintRefundPaymentReceiptMessage message);
        void OnPrintJobStatusResponse(PrintJobStatusResponse response);
        void OnRetrievePrintersResponse(RetrievePrintersResponse response);
        void OnCustomActivityResponse(CustomActivityResponse response);
        void OnRetrieveDeviceStatusResponse(RetrieveDeviceStatusResponse response);
        void OnMessageFromActivity(MessageFromActivity response);
        void OnResetDeviceResponse(ResetDeviceResponse response);
        void OnRetrievePaymentResponse(RetrievePaymentResponse response);
        void OnPrintJobStatusRequest(PrintJobStatusRequest request);
        void OnDisplayReceiptOptionsResponse(DisplayReceiptOptionsResponse response);
        void OnInvalidStateTransitionResponse(InvalidStateTransitionNotification message);
        void OnCustomerProvidedData(CustomerProvidedDataEvent response);
    }

    public static class CloverConnectorFactory
    {
        /// <summary>A connector to the terminal the configuration names (the in-process stand-in).</summary>
        public static ICloverConnector createICloverConnector(CloverDeviceConfiguration config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            return new CloverSdk.StandIn.StandInConnector(config);
        }
    }

    public static class ExternalIDUtil
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>A random id of the given length from upper-case letters and digits.</summary>
        public static string GenerateRandomString(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var sb = new StringBuilder(length);
            foreach (var b in bytes)
            {
                sb.Append(Alphabet[b % Alphabet.Length]);
            }
            return sb.ToString();
        }
    }
}
