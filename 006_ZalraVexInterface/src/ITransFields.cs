namespace ZalraVex.Interface
{
    /// <summary>The fields of the requested transaction (HardwareLibrary.TransFields).</summary>
    public interface ITransFields
    {
        string TransType { get; set; }
        string OriginalTransType { get; set; }
        string UniqueTransRef { get; set; }
        string OriginalUniqueTransRef { get; set; }
        string TransactionReference { get; set; }
        string AccountData { get; set; }
        string AccountExpirationDate { get; set; }
        string AccountCardType { get; set; }
        string CVVNumber { get; set; }
        bool isSwipe { get; set; }
        bool wasSwipeEncrypted { get; set; }
        bool wasTestDebit { get; set; }
        decimal AmountTotal { get; set; }
        decimal AmountTip { get; set; }
        decimal AmountFee { get; set; }
        string ApprovalNumber { get; set; }
        string BillingName { get; set; }
        string BillingStreetAddress { get; set; }
        string BillingZip { get; set; }
        string Cashier { get; set; }
        string Level2CustomerCode { get; set; }
        string Level2OrderNumber { get; set; }
        decimal Level2Tax { get; set; }
        bool AllowPartialApprovals { get; set; }
        string ReportName { get; set; }
        string Format { get; set; }
        string fromDate { get; set; }
        string toDate { get; set; }
        string fileName { get; set; }
        string text { get; set; }
        int signatureReduction { get; set; }

        /// <summary>A copy without the card data, for reporting.</summary>
        ITransFields safeClone(IEasyIntegrator easyIntegrator);
        /// <summary>Clears the card number, expiry date and CVV.</summary>
        void clearSensitiveFields();
        void Clear();
    }
}
