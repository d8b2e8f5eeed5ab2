// Stand-in for the terminal SDK's request types (com.clover.remotepay.sdk), not the vendor's SDK.
// Only the properties the Clover driver (001) sets are here; the stand-in terminal
// (CloverSdk.StandIn.Terminal) acts on them. Amounts are in cents.
using System.Collections.Generic;
using com.clover.sdk.v3.merchant;
using com.clover.sdk.v3.payments;

namespace com.clover.remotepay.sdk
{
    /// <summary>What every card-taking request carries.</summary>
    public abstract class BaseTransactionRequest
    {
        /// <summary>The POS's id for this request; the payment keeps it as externalPaymentId.</summary>
        public string ExternalId { get; set; }
        public long Amount { get; set; }
        public int? CardEntryMethods { get; set; }
        /// <summary>The card is keyed by the clerk instead of read from the customer.</summary>
        public bool? CardNotPresent { get; set; }
        public bool? DisablePrinting { get; set; }
        public bool? DisableRestartTransactionOnFail { get; set; }
        public bool? DisableDuplicateChecking { get; set; }
        public bool? DisableReceiptSelection { get; set; }
        /// <summary>Duplicate/offline challenges are accepted by the terminal without asking the POS.</summary>
        public bool? AutoAcceptPaymentConfirmations { get; set; }
    }

    /// <summary>Sale and auth: requests that may take a saved card, a signature and tips.</summary>
    public abstract class TransactionRequest : BaseTransactionRequest
    {
        /// <summary>A saved card to charge instead of reading one.</summary>
        public VaultedCard VaultedCard { get; set; }
        public Dictionary<string, string> RegionalExtras { get; } = new Dictionary<string, string>();
        /// <summary>A signature is asked for above this total.</summary>
        public long? SignatureThreshold { get; set; }
        public DataEntryLocation? SignatureEntryLocation { get; set; }
        /// <summary>The terminal accepts the signature itself instead of asking the POS.</summary>
        public bool? AutoAcceptSignature { get; set; }
        public List<TipSuggestion> TipSuggestions { get; set; }
        public bool? DisableCashback { get; set; }
        public long? TaxAmount { get; set; }
        public long? TippableAmount { get; set; }
        public bool? AllowOfflinePayment { get; set; }
        public bool? ForceOfflinePayment { get; set; }
    }

    public class SaleRequest : TransactionRequest
    {
        public long? TipAmount { get; set; }
        public TipMode? TipMode { get; set; }
    }

    /// <summary>A payment whose tip may be adjusted afterwards.</summary>
    public class AuthRequest : TransactionRequest
    {
    }

    /// <summary>A hold on the card, captured later.</summary>
    public class PreAuthRequest : BaseTransactionRequest
    {
    }

    /// <summary>Money back to a card without an original payment.</summary>
    public class ManualRefundRequest : BaseTransactionRequest
    {
    }

    public class CapturePreAuthRequest
    {
        public string PaymentID { get; set; }
        public long Amount { get; set; }
        public long TipAmount { get; set; }
    }

    public class TipAdjustAuthRequest
    {
        public string PaymentID { get; set; }
        public string OrderID { get; set; }
        public long? TipAmount { get; set; }
    }

    public class VoidPaymentRequest
    {
        public string PaymentId { get; set; }
        public string OrderId { get; set; }
        public string VoidReason { get; set; }
    }

    public class RefundPaymentRequest
    {
        public string PaymentId { get; set; }
        public string OrderId { get; set; }
        /// <summary>Cents to refund; ignored when FullRefund is set.</summary>
        public long Amount { get; set; }
        public bool FullRefund { get; set; }
        public bool? DisablePrinting { get; set; }
        public bool? DisableReceiptSelection { get; set; }
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();
    }

    public class ReadCardDataRequest
    {
        public int? CardEntryMethods { get; set; }
        public bool? IsForceSwipePinEntry { get; set; }
    }

    /// <summary>Starts an app (activity) on the terminal, handing it a payload.</summary>
    public class CustomActivityRequest
    {
        public string Action { get; set; }
        public string Payload { get; set; }
        public bool NonBlocking { get; set; }
    }

    public enum TipMode
    {
        TIP_PROVIDED,
        ON_SCREEN_BEFORE_PAYMENT
    }
}
