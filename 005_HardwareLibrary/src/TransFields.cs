using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The requested transaction. TSLClass reports a safe clone of it.</summary>
    public class TransFields : ITransFields
    {
        private readonly IEasyIntegrator _easyIntegrator;

        public string TransType { get; set; }
        public string OriginalTransType { get; set; }
        public string UniqueTransRef { get; set; }
        public string OriginalUniqueTransRef { get; set; }
        public string TransactionReference { get; set; }
        public string AccountData { get; set; }
        public string AccountExpirationDate { get; set; }
        public string AccountCardType { get; set; }
        public string CVVNumber { get; set; }
        public bool isSwipe { get; set; }
        public bool wasSwipeEncrypted { get; set; }
        public bool wasTestDebit { get; set; }
        public decimal AmountTotal { get; set; }
        public decimal AmountTip { get; set; }
        public decimal AmountFee { get; set; }
        public string ApprovalNumber { get; set; }
        public string BillingName { get; set; }
        public string BillingStreetAddress { get; set; }
        public string BillingZip { get; set; }
        public string Cashier { get; set; }
        public string Level2CustomerCode { get; set; }
        public string Level2OrderNumber { get; set; }
        public decimal Level2Tax { get; set; }
        public bool AllowPartialApprovals { get; set; }
        public string ReportName { get; set; }
        public string Format { get; set; }
        public string fromDate { get; set; }
        public string toDate { get; set; }
        public string fileName { get; set; }
        public string text { get; set; }
        /// <summary>Percent by which a saved signature is made smaller; 60 unless the request says.</summary>
        public int signatureReduction { get; set; }

        public TransFields(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            Clear();
        }

        public ITransFields safeClone(IEasyIntegrator easyIntegrator)
        {
            var clone = (TransFields)MemberwiseClone();
            clone.clearSensitiveFields();
            return clone;
        }

        public void clearSensitiveFields()
        {
            AccountData = "";
            AccountExpirationDate = "";
            CVVNumber = "";
        }

        public void Clear()
        {
            TransType = "";
            OriginalTransType = "";
            UniqueTransRef = "";
            OriginalUniqueTransRef = "";
            TransactionReference = "";
            AccountCardType = "";
            isSwipe = false;
            wasSwipeEncrypted = false;
            wasTestDebit = false;
            AmountTotal = 0m;
            AmountTip = 0m;
            AmountFee = 0m;
            ApprovalNumber = "";
            BillingName = "";
            BillingStreetAddress = "";
            BillingZip = "";
            Cashier = "";
            Level2CustomerCode = "";
            Level2OrderNumber = "";
            Level2Tax = 0m;
            AllowPartialApprovals = false;
            ReportName = "";
            Format = "";
            fromDate = "";
            toDate = "";
            fileName = "";
            text = "";
            signatureReduction = 60;
            clearSensitiveFields();
        }
    }
}
