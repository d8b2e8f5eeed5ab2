/*
 * Holds the outcome of one request as plain settable fields. The constructor calls Clear, so every
 * string starts empty, every amount and code at zero, both dates at DateTime.MinValue and the
 * receipt as a fresh ReceiptFields. setException marks a failure, and ValidateLength cuts the
 * free-text fields to 255 characters. Both clones copy the fields with MemberwiseClone: safeClone
 * masks the account and keeps the same receipt object, while clone2 gives the copy a receipt of
 * its own.
 */
using System;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The result of the request, returned to the POS and reported to TSL.</summary>
    public class ResultsFields : IResultsFields
    {
        /// <summary>The longest free text the reporting service keeps in one field.</summary>
        private const int MAX_TEXT_LENGTH = 255;

        private readonly IEasyIntegrator _easyIntegrator;

        /// <summary>
        /// A failure reads as ResultStatus false with the reason in ResultMessage; setException
        /// sets both together.
        /// </summary>
        public bool ResultStatus { get; set; }
        public string ResultMessage { get; set; }
        public string TransactionType { get; set; }
        public string UniqueTransID { get; set; }
        public string ApprovalNumberResult { get; set; }
        public decimal AmountProcessed { get; set; }
        public decimal AmountBalance { get; set; }
        public decimal AmountTipped { get; set; }
        public string AccountCardType { get; set; }
        public string AccountExpiryDate { get; set; }
        public string AccountEntryMethod { get; set; }
        public string AccountHash { get; set; }
        public string MaskedAccount { get; set; }
        public string BillingName { get; set; }
        public string BatchNumber { get; set; }
        public string AVSResponseCode { get; set; }
        public string AVSResponseText { get; set; }
        public string CVVResponseCode { get; set; }
        public string CVVResponseText { get; set; }
        public string CardNickname { get; set; }
        public string LocationID { get; set; }
        public bool TokenSaved { get; set; }
        public string Signature { get; set; }
        public string Receipt { get; set; }
        public string Route { get; set; }
        public bool DuplicateTransaction { get; set; }
        public DateTime ComputerDateTime { get; set; }
        public DateTime TerminalDateTime { get; set; }
        public int ComputerTimeZoneOffset { get; set; }
        /// <summary>
        /// Typed as the interface, so clone2 copies it only when it is a ReceiptFields; any other
        /// implementation stays shared with the clone.
        /// </summary>
        public IReceiptFields receiptFields { get; set; }
        public string DeviceIPAddress { get; set; }
        public string DeviceBatchNumber { get; set; }
        public string MerchantId { get; set; }
        public decimal AmountCashBack { get; set; }
        public string AID { get; set; }
        public string TVR { get; set; }
        public string TSI { get; set; }
        public int CVMCode { get; set; }
        public string CardHolderVerificationMethod { get; set; }
        public string AuthorizationMode { get; set; }
        public string CurrencyIndicator { get; set; }
        public string IAD { get; set; }
        public string ARC { get; set; }
        public string EMVOfflineData { get; set; }
        public string Result { get; set; }
        public decimal AmountBill { get; set; }
        public decimal AmountFee { get; set; }
        public string safeMaskedAccount { get; set; }
        public string eiVersion { get; set; }
        public string First6Digits { get; set; }
        public string PaxGlobalUID { get; set; }
        public string CloverPaymentID { get; set; }

        public ResultsFields(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            // Clear sets every field, so a fresh instance has no null string and no null receipt.
            Clear();
        }

        /// <summary>A copy whose account number is masked; the receipt is shared.</summary>
        public IResultsFields safeClone(IEasyIntegrator easyIntegrator)
        {
            // MemberwiseClone copies references as references, so the clone's receiptFields is the
            // same ReceiptFields object as the source's.
            var clone = (ResultsFields)MemberwiseClone();
            // Only the clone's MaskedAccount is replaced by its masked form; the source keeps its
            // own value.
            clone.MaskedAccount = MaskedAccount.MaskAccountNumber();
            return clone;
        }

        /// <summary>
        /// Only these five free-text fields are cut; others such as Receipt or Signature keep their
        /// full length.
        /// </summary>
        public void ValidateLength()
        {
            ResultMessage = Cut(ResultMessage);
            BillingName = Cut(BillingName);
            AVSResponseText = Cut(AVSResponseText);
            CVVResponseText = Cut(CVVResponseText);
            CardNickname = Cut(CardNickname);
        }

        private static string Cut(string value)
        {
            // Null passes through unchanged. A 300-character message keeps its first 255
            // characters, and a 255-character one is returned as it is.
            return value != null && value.Length > MAX_TEXT_LENGTH ? value.Substring(0, MAX_TEXT_LENGTH) : value;
        }

        /// <summary>
        /// Resets the instance for reuse. receiptFields gets a new empty ReceiptFields rather than
        /// having the old one emptied, so a safeClone that shares the old receipt keeps its lines.
        /// </summary>
        public void Clear()
        {
            ResultStatus = false;
            ResultMessage = "";
            TransactionType = "";
            UniqueTransID = "";
            ApprovalNumberResult = "";
            AmountProcessed = 0m;
            AmountBalance = 0m;
            AmountTipped = 0m;
            AccountCardType = "";
            AccountExpiryDate = "";
            AccountEntryMethod = "";
            AccountHash = "";
            MaskedAccount = "";
            BillingName = "";
            BatchNumber = "";
            AVSResponseCode = "";
            AVSResponseText = "";
            CVVResponseCode = "";
            CVVResponseText = "";
            CardNickname = "";
            LocationID = "";
            TokenSaved = false;
            Signature = "";
            Receipt = "";
            Route = "";
            DuplicateTransaction = false;
            ComputerDateTime = DateTime.MinValue;
            TerminalDateTime = DateTime.MinValue;
            ComputerTimeZoneOffset = 0;
            receiptFields = new ReceiptFields();
            DeviceIPAddress = "";
            DeviceBatchNumber = "";
            MerchantId = "";
            AmountCashBack = 0m;
            AID = "";
            TVR = "";
            TSI = "";
            CVMCode = 0;
            CardHolderVerificationMethod = "";
            AuthorizationMode = "";
            CurrencyIndicator = "";
            IAD = "";
            ARC = "";
            EMVOfflineData = "";
            Result = "";
            AmountBill = 0m;
            AmountFee = 0m;
            safeMaskedAccount = "";
            eiVersion = "";
            First6Digits = "";
            PaxGlobalUID = "";
            CloverPaymentID = "";
        }

        /// <summary>
        /// Every other field is left as it was; only the status goes false and the message is
        /// replaced.
        /// </summary>
        public void setException(string message)
        {
            ResultStatus = false;
            ResultMessage = message;
        }

        public void setException(Exception exception)
        {
            // Only the exception's Message is kept; its type and stack trace are dropped.
            setException(exception.Message);
        }

        /// <summary>A copy of every field, with its own receipt.</summary>
        public IResultsFields clone2(IEasyIntegrator easyIntegrator)
        {
            // This is a shallow copy first. The receipt is then swapped for its own Copy, so
            // adding lines to the clone does not touch the source.
            var clone = (ResultsFields)MemberwiseClone();
            if (receiptFields is ReceiptFields receipt) clone.receiptFields = receipt.Copy();
            return clone;
        }
    }
}
