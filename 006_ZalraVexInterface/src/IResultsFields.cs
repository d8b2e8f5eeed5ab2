using System;

namespace ZalraVex.Interface
{
    /// <summary>The result of the request, returned to the POS (HardwareLibrary.ResultsFields).</summary>
    public interface IResultsFields
    {
        bool ResultStatus { get; set; }
        string ResultMessage { get; set; }
        string TransactionType { get; set; }
        string UniqueTransID { get; set; }
        string ApprovalNumberResult { get; set; }
        decimal AmountProcessed { get; set; }
        decimal AmountBalance { get; set; }
        decimal AmountTipped { get; set; }
        string AccountCardType { get; set; }
        string AccountExpiryDate { get; set; }
        string AccountEntryMethod { get; set; }
        string AccountHash { get; set; }
        string MaskedAccount { get; set; }
        string BillingName { get; set; }
        string BatchNumber { get; set; }
        string AVSResponseCode { get; set; }
        string AVSResponseText { get; set; }
        string CVVResponseCode { get; set; }
        string CVVResponseText { get; set; }
        string CardNickname { get; set; }
        string LocationID { get; set; }
        bool TokenSaved { get; set; }
        string Signature { get; set; }
        string Receipt { get; set; }
        string Route { get; set; }
        bool DuplicateTransaction { get; set; }
        DateTime ComputerDateTime { get; set; }
        DateTime TerminalDateTime { get; set; }
        int ComputerTimeZoneOffset { get; set; }
        IReceiptFields receiptFields { get; set; }
        string DeviceIPAddress { get; set; }
        string DeviceBatchNumber { get; set; }
        string MerchantId { get; set; }
        decimal AmountCashBack { get; set; }
        string AID { get; set; }
        string TVR { get; set; }
        string TSI { get; set; }
        int CVMCode { get; set; }
        string CardHolderVerificationMethod { get; set; }
        string AuthorizationMode { get; set; }
        string CurrencyIndicator { get; set; }
        string IAD { get; set; }
        string ARC { get; set; }
        string EMVOfflineData { get; set; }
        /// <summary>The processor's result code (TransLink).</summary>
        string Result { get; set; }
        decimal AmountBill { get; set; }
        decimal AmountFee { get; set; }
        /// <summary>The account's last four digits behind a fixed mask, "************1234" (StaticMethods.MaskAndTruncate).</summary>
        string safeMaskedAccount { get; set; }
        /// <summary>The EI server's version, asked for with the EIVersion command.</summary>
        string eiVersion { get; set; }
        string First6Digits { get; set; }
        string PaxGlobalUID { get; set; }
        string CloverPaymentID { get; set; }

        /// <summary>A copy with the account masked, for reporting.</summary>
        IResultsFields safeClone(IEasyIntegrator easyIntegrator);
        /// <summary>Cuts the free-text fields to the lengths the reporting service stores.</summary>
        void ValidateLength();
        void Clear();
        /// <summary>Marks the request failed with the message.</summary>
        void setException(string message);
        /// <summary>Marks the request failed with the exception's message.</summary>
        void setException(Exception exception);
        /// <summary>A full copy (the receipt copied too) for the integrator.</summary>
        IResultsFields clone2(IEasyIntegrator easyIntegrator);
    }
}
