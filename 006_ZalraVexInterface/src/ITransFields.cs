using System.Xml;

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
        /// <summary>The card number read from AccountData (a swipe's track, or the keyed number).</summary>
        string acct { get; set; }
        /// <summary>The amount the POS asked for, when a partial amount replaced AmountTotal.</summary>
        decimal originalAmount { get; set; }
        /// <summary>No "Processing" dialog for this transaction.</summary>
        bool dontShowProcessing { get; set; }

        // Check (ACH) transactions.
        string Routing { get; set; }
        string ACHType { get; set; }
        string ACHFormat { get; set; }
        string CheckNumber { get; set; }
        string DriversLicense { get; set; }
        string DriversLicenseState { get; set; }
        string Phone { get; set; }

        /// <summary>Reads the request's TransFields element (a child of its root).</summary>
        void populateTransFields(XmlElement root);
        /// <summary>Reads a swipe (track 1 or 2) or a keyed number into acct, BillingName and AccountExpirationDate.</summary>
        void processSwipe(string data);
        /// <summary>Logs the fields, the card data masked.</summary>
        void logIt(ILog log);

        /// <summary>A copy without the card data, for reporting.</summary>
        ITransFields safeClone(IEasyIntegrator easyIntegrator);
        /// <summary>Clears the card number, expiry date and CVV.</summary>
        void clearSensitiveFields();
        void Clear();
    }
}
