// Stand-in for the terminal SDK's responses and messages (com.clover.remotepay.sdk), not the
// vendor's SDK. Only the members the Clover driver (001) reads are here. The stand-in terminal never
// raises the activity start/end, message-from-activity, print, closeout and the other callbacks
// whose parameter types (CloverDeviceEvent, MessageFromActivity, the empty classes) sit here only
// because the listener names them.
using System;
using System.Collections.Generic;
using com.clover.remotepay.transport;
using com.clover.sdk.v3.payments;

namespace com.clover.remotepay.sdk
{
    public enum ResponseCode
    {
        SUCCESS,
        FAIL,
        CANCEL
    }

    /// <summary>The terminal's state as a status or reset reply reports it.</summary>
    public enum CloverDeviceState
    {
        UNKNOWN,
        IDLE,
        WAITING_FOR_POS
    }

    public abstract class BaseResponse
    {
        public bool Success { get; set; }
        public ResponseCode Result { get; set; }
        public string Reason { get; set; }
        public string Message { get; set; }
    }

    public class PaymentResponse : BaseResponse
    {
        public Payment Payment { get; set; }
        /// <summary>The on-screen signature, when one was taken.</summary>
        public Signature2 Signature { get; set; }
    }

    public class SaleResponse : PaymentResponse
    {
    }

    public class AuthResponse : PaymentResponse
    {
    }

    public class PreAuthResponse : PaymentResponse
    {
    }

    public class CapturePreAuthResponse : BaseResponse
    {
        public long Amount { get; set; }
        public long? TipAmount { get; set; }
    }

    public class TipAdjustAuthResponse : BaseResponse
    {
        public long? TipAmount { get; set; }
    }

    public class VoidPaymentResponse : BaseResponse
    {
        public Payment Payment { get; set; }
    }

    public class ManualRefundResponse : BaseResponse
    {
        public Credit Credit { get; set; }
    }

    public class RefundPaymentResponse : BaseResponse
    {
        public Refund Refund { get; set; }
    }

    public class VaultCardResponse : BaseResponse
    {
        public VaultedCard Card { get; set; }
    }

    public class ReadCardDataResponse : BaseResponse
    {
        public CardData CardData { get; set; }
    }

    public class CustomActivityResponse : BaseResponse
    {
        public string Payload { get; set; }
    }

    public class RetrieveDeviceStatusResponse : BaseResponse
    {
        public CloverDeviceState State { get; set; }
    }

    public class ResetDeviceResponse : BaseResponse
    {
        public CloverDeviceState State { get; set; }
    }

    public class RetrievePaymentResponse : BaseResponse
    {
        public Payment Payment { get; set; }
    }

    /// <summary>The terminal asks the POS to accept or reject a payment it has doubts about
    /// (answered with ICloverConnector.AcceptPayment / RejectPayment).</summary>
    public class ConfirmPaymentRequest
    {
        public Payment Payment { get; set; }
        public List<Challenge> Challenges { get; set; }
    }

    /// <summary>The terminal asks the POS to check the customer's signature (a null Signature means
    /// the signature is on paper). The POS answers with Accept or Reject.</summary>
    public class VerifySignatureRequest
    {
        private readonly Action _accept;
        private readonly Action _reject;

        internal VerifySignatureRequest(Signature2 signature, Action accept, Action reject)
        {
            Signature = signature;
            _accept = accept;
            _reject = reject;
        }

        public Signature2 Signature { get; }

        public virtual void Accept() => _accept?.Invoke();

        public virtual void Reject() => _reject?.Invoke();
    }

    public class MerchantInfo
    {
        public DeviceInfo Device { get; set; }
    }

    public class DeviceInfo
    {
        public string Serial { get; set; }
    }

    public class CloverDeviceEvent
    {
        public DeviceEventState EventState { get; set; }
        public string Message { get; set; }
        public InputOption[] InputOptions { get; set; }

        public enum DeviceEventState
        {
            FAILED,
            DECLINED
        }
    }

    public class CloverDeviceErrorEvent
    {
        public string Message { get; set; }
    }

    public class MessageFromActivity
    {
        public string Payload { get; set; }
    }

    public class VoidPaymentRefundResponse { }
    public class CloseoutResponse { }
    public class RetrievePendingPaymentsResponse { }
    public class PrintJobStatusResponse { }
    public class RetrievePrintersResponse { }
    public class DisplayReceiptOptionsResponse { }
    public class PrintManualRefundReceiptMessage { }
    public class PrintManualRefundDeclineReceiptMessage { }
    public class PrintPaymentReceiptMessage { }
    public class PrintPaymentDeclineReceiptMessage { }
    public class PrintPaymentMerchantCopyReceiptMessage { }
    public class PrintRefundPaymentReceiptMessage { }
    public class PrintJobStatusRequest { }
    public class InvalidStateTransitionNotification { }
    public class CustomerProvidedDataEvent { }
}
