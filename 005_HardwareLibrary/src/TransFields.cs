/*
 * Holds the fields of one requested transaction. populateTransFields clears everything and reads
 * the request's TransFields attributes. It then derives the swipe flags from AccountData and,
 * through processSwipe, acct, the cardholder name and the expiry. Clear and clearSensitiveFields
 * set the starting values. safeClone gives a copy with the card data blanked, and logIt writes a
 * line with the account masked.
 */
using System.Linq;
using System.Xml;
using Messaging;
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
        /// <summary>
        /// acct is not read from the request; processSwipe fills it with the card number taken from
        /// AccountData.
        /// </summary>
        public string acct { get; set; }
        public decimal originalAmount { get; set; }
        public bool dontShowProcessing { get; set; }
        public string Routing { get; set; }
        public string ACHType { get; set; }
        public string ACHFormat { get; set; }
        public string CheckNumber { get; set; }
        public string DriversLicense { get; set; }
        public string DriversLicenseState { get; set; }
        public string Phone { get; set; }

        public TransFields(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            Clear();
        }

        public ITransFields safeClone(IEasyIntegrator easyIntegrator)
        {
            // MemberwiseClone copies every field, then only the copy has its card number, track
            // data, expiry and CVV blanked.
            var clone = (TransFields)MemberwiseClone();
            clone.clearSensitiveFields();
            return clone;
        }

        public void clearSensitiveFields()
        {
            acct = "";
            AccountData = "";
            AccountExpirationDate = "";
            CVVNumber = "";
        }

        /// <summary>
        /// Sets every field to its empty value, but signatureReduction goes back to 60 rather than
        /// 0. The card fields are blanked last, through clearSensitiveFields.
        /// </summary>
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
            originalAmount = 0m;
            dontShowProcessing = false;
            Routing = "";
            ACHType = "";
            ACHFormat = "";
            CheckNumber = "";
            DriversLicense = "";
            DriversLicenseState = "";
            Phone = "";
            clearSensitiveFields();
        }

        /// <summary>
        /// Starts from clear fields and reads the attributes of the request's TransFields element,
        /// each named as its field. Track data in AccountData marks the transaction as swiped.
        /// </summary>
        public void populateTransFields(XmlElement root)
        {
            // Clearing first means any field missing from the request keeps its default rather
            // than the previous request's value.
            Clear();
            var element = root.GetElement(nameof(TransFields));
            // With no TransFields element, every field stays cleared and no swipe is processed.
            if (element == null) return;

            TransType = element.GetField(nameof(TransType));
            OriginalTransType = element.GetField(nameof(OriginalTransType));
            UniqueTransRef = element.GetField(nameof(UniqueTransRef));
            OriginalUniqueTransRef = element.GetField(nameof(OriginalUniqueTransRef));
            TransactionReference = element.GetField(nameof(TransactionReference));
            AccountData = element.GetField(nameof(AccountData));
            AccountExpirationDate = element.GetField(nameof(AccountExpirationDate));
            AccountCardType = element.GetField(nameof(AccountCardType));
            CVVNumber = element.GetField(nameof(CVVNumber));
            AmountTotal = element.GetDecimalField(nameof(AmountTotal));
            AmountTip = element.GetDecimalField(nameof(AmountTip));
            AmountFee = element.GetDecimalField(nameof(AmountFee));
            ApprovalNumber = element.GetField(nameof(ApprovalNumber));
            BillingName = element.GetField(nameof(BillingName));
            BillingStreetAddress = element.GetField(nameof(BillingStreetAddress));
            BillingZip = element.GetField(nameof(BillingZip));
            Cashier = element.GetField(nameof(Cashier));
            Level2CustomerCode = element.GetField(nameof(Level2CustomerCode));
            Level2OrderNumber = element.GetField(nameof(Level2OrderNumber));
            Level2Tax = element.GetDecimalField(nameof(Level2Tax));
            AllowPartialApprovals = element.GetBoolField(nameof(AllowPartialApprovals));
            ReportName = element.GetField(nameof(ReportName));
            Format = element.GetField(nameof(Format));
            fromDate = element.GetField(nameof(fromDate));
            toDate = element.GetField(nameof(toDate));
            fileName = element.GetField(nameof(fileName));
            text = element.GetField(nameof(text));
            // 60 is the default passed to GetIntField, the same value Clear sets.
            signatureReduction = element.GetIntField(nameof(signatureReduction), 60);
            Routing = element.GetField(nameof(Routing));
            ACHType = element.GetField(nameof(ACHType));
            ACHFormat = element.GetField(nameof(ACHFormat));
            CheckNumber = element.GetField(nameof(CheckNumber));
            DriversLicense = element.GetField(nameof(DriversLicense));
            DriversLicenseState = element.GetField(nameof(DriversLicenseState));
            Phone = element.GetField(nameof(Phone));

            // Any non-empty AccountData that Swipe.isManualEntry does not treat as keyed counts as
            // a swipe. wasSwipeEncrypted is checked only then; otherwise it stays false from
            // Clear.
            if (!string.IsNullOrEmpty(AccountData) && !Swipe.isManualEntry(AccountData))
            {
                isSwipe = true;
                wasSwipeEncrypted = Swipe.wasSwipeEncrypted(AccountData);
            }
            // This runs even for empty data, so acct is always reset. A track 1 name or date
            // overwrites the BillingName and expiry read from the attributes above.
            processSwipe(AccountData);
        }

        /// <summary>
        /// Reads a card number into acct. A keyed number is taken as its digits. Track 1
        /// ("%B" number "^" SURNAME/GIVEN "^" YYMM ...) also gives BillingName ("GIVEN SURNAME") and
        /// AccountExpirationDate (MMYY); track 2 (";" number "=" YYMM ...) the date. An encrypting
        /// reader's masked digits ('*') are kept as they are.
        /// </summary>
        public void processSwipe(string data)
        {
            // acct is reset first, so data that matches no format leaves it empty rather than
            // stale.
            acct = "";
            if (string.IsNullOrWhiteSpace(data)) return;
            // Swipe.normalize may rewrite data in place through ref, and every check below sees
            // the normalized text.
            Swipe.normalize(ref data);
            if (Swipe.isManualEntry(data))
            {
                // Keyed data keeps only its digits; for example, "1234 5678-9012" gives
                // "123456789012".
                acct = new string(data.Where(char.IsDigit).ToArray());
                return;
            }

            // Only the part before the first '|' is parsed; with no '|', the whole text is used.
            var tracks = data.Split('|')[0];
            var track1End = tracks.IndexOf(Swipe.T1_END);
            if (tracks.StartsWith(Swipe.T1_START) && tracks.Contains("^"))
            {
                // Drops the first character and stops before the track 1 end marker, or at the
                // text's end when no marker is found after index 0. For example,
                // %B1234^DOE/JANE^2512101 followed by the end marker splits into B1234, DOE/JANE
                // and 2512101.
                var fields = tracks.Substring(1, (track1End > 0 ? track1End : tracks.Length) - 1).Split('^');
                // The format code B, in either case, is trimmed, so B1234 gives 1234.
                acct = CardDigits(fields[0].TrimStart('B', 'b'));
                // DOE/JANE becomes JANE DOE; a name with no '/' is kept as it is, trimmed.
                if (fields.Length > 1) BillingName = NameOf(fields[1]);
                if (fields.Length > 2) SetExpiration(fields[2]);
                return;
            }

            // Without a track 1 that has '^', the card comes from track 2. The text after its
            // start marker up to '=' is the number, and the rest starts with YYMM. With no marker
            // or no '=', acct stays empty.
            var track2Start = tracks.IndexOf(Swipe.T2_START);
            if (track2Start < 0) return;
            var track2 = tracks.Substring(track2Start + 1);
            var separator = track2.IndexOf('=');
            if (separator < 0) return;
            acct = CardDigits(track2.Substring(0, separator));
            SetExpiration(track2.Substring(separator + 1));
        }

        /// <summary>
        /// Keeps only digits and '*', so a masked number stays masked while spaces and other
        /// characters are dropped.
        /// </summary>
        private static string CardDigits(string value) => new string(value.Where(c => char.IsDigit(c) || c == '*').ToArray());

        private static string NameOf(string trackName)
        {
            var parts = trackName.Split('/');
            // The parts on either side of the first '/' are swapped and trimmed, and anything
            // after a second '/' is ignored; for example, "DOE/JANE/MR" gives "JANE DOE".
            var name = parts.Length > 1 ? parts[1].Trim() + " " + parts[0].Trim() : trackName;
            return name.Trim();
        }

        private void SetExpiration(string yymmAndMore)
        {
            // Only a four-digit start counts, and YYMM is reordered to MMYY, so 2512 gives 1225.
            // Otherwise AccountExpirationDate keeps what it had.
            if (yymmAndMore.Length >= 4 && yymmAndMore.Substring(0, 4).All(char.IsDigit))
                AccountExpirationDate = yymmAndMore.Substring(2, 2) + yymmAndMore.Substring(0, 2);
        }

        public void logIt(ILog log)
        {
            // The account shown is acct when set, else the raw AccountData, either way through
            // MaskAccountNumber. CVV, expiry and billing fields are left out of the line.
            log.log(string.Format("TransFields: TransType={0} AmountTotal={1} AmountTip={2} AmountFee={3} Account={4} Swiped={5} UniqueTransRef={6} ApprovalNumber={7} Level2Tax={8} Level2OrderNumber={9}",
                TransType, AmountTotal, AmountTip, AmountFee, (string.IsNullOrEmpty(acct) ? AccountData : acct).MaskAccountNumber(), isSwipe,
                UniqueTransRef, ApprovalNumber, Level2Tax, Level2OrderNumber), Verbosity.Info);
        }
    }
}
