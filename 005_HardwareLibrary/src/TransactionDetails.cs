using System;

namespace HardwareLibrary
{
    /// <summary>A transaction as the TSL reporting service returns it (TSLClass.GetTransaction*).</summary>
    public class TransactionDetails
    {
        public string TransactionResultId { get; set; }
        public string TransactionId { get; set; }
        public string ExternalTransactionId { get; set; }
        public DateTime InitialDate { get; set; }
        public string TransactionType { get; set; }
        public decimal AmountProcessed { get; set; }
        public bool ResultStatus { get; set; }
        /// <summary>1 once the transaction has been voided.</summary>
        public int? AdjustmentTypeId { get; set; }
        /// <summary>For a force: the result id of the transaction it completed.</summary>
        public string AdjustedTransactionResultId { get; set; }
        public string UniqueTransId { get; set; }
        public string TransactionReference { get; set; }
        public string AccountCardType { get; set; }
        public string AccountExpiryDate { get; set; }
        public string ApprovalNumberResult { get; set; }
        public string AuthCode { get; set; }
        public string MaskedAccount { get; set; }
        public string First6Digits { get; set; }
        public string BillingName { get; set; }
        public string DeviceBatchNumber { get; set; }
        public string DeviceIPAddress { get; set; }
        public string PaxGlobalUID { get; set; }
        public string CloverPaymentID { get; set; }
    }
}
