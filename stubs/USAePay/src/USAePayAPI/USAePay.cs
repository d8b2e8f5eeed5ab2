// Stand-in (not the vendor's SDK): the gateway client the MP200 driver uses for keyed sales and
// auths, returns, forces, voids, tip adjusts and batch close. Only the members the driver calls,
// written from those calls. Each call is answered from the request and the in-memory Ledger shared
// with the terminal middleware stand-in: "A" approved, "D" declined (expired card), "E" error
// (bad input, unknown or unusable reference number). Nothing goes over the network.
using System.Globalization;

namespace USAePayAPI
{
    public class USAePay
    {
        private string _batch;

        // Request fields.
        public string SourceKey { get; set; }
        public string Pin { get; set; }
        public string CardHolder { get; set; }
        public string CardNumber { get; set; }
        public string CardExp { get; set; }
        public string Cvv2 { get; set; }
        public string AvsStreet { get; set; }
        public string AvsZip { get; set; }
        public string Invoice { get; set; }
        public string Clerk { get; set; }
        public string CustID { get; set; }
        public string Command { get; set; }
        public string RefNum { get; set; }
        public string OrigAuthCode { get; set; }
        public decimal Amount { get; set; }
        public decimal Tip { get; set; }
        /// <summary>Seconds; kept only, as the stand-in answers at once.</summary>
        public int Timeout { get; set; }

        // Result fields of the last call.
        public string ResultCode { get; private set; }
        public string Result { get; private set; }
        public string ErrorMesg { get; private set; }
        public string AuthCode { get; private set; }
        public string AuthAmount { get; private set; }
        public string AvsResult { get; private set; }
        public string AvsResultCode { get; private set; }
        public string Cvv2Result { get; private set; }
        public string Cvv2ResultCode { get; private set; }
        public string ResultRefNum { get; private set; }
        public string ProcRefNum { get; private set; }
        public bool IsDuplicate { get; private set; }
        /// <summary>The batch of the last call, or the open batch before any call.</summary>
        public string Batch => _batch ?? Ledger.OpenBatch.ToString(CultureInfo.InvariantCulture);

        public bool Sale() => Charge(EntryKind.Sale, null);

        public bool AuthOnly() => Charge(EntryKind.AuthOnly, null);

        /// <summary>A keyed return: credits the card sent, with no original transaction.</summary>
        public bool Credit() => Charge(EntryKind.Credit, null);

        /// <summary>A keyed force: a sale carrying an approval code obtained elsewhere.</summary>
        public bool PostAuth()
        {
            if (!Begin()) return false;
            if (string.IsNullOrWhiteSpace(OrigAuthCode)) return Fail("Original authorization code required");
            return Charge(EntryKind.Sale, OrigAuthCode);
        }

        /// <summary>Runs the request named by Command.</summary>
        public bool Process()
        {
            switch (Command)
            {
                case "cc:sale": return Sale();
                case "cc:authonly": return AuthOnly();
                case "cc:refund": return Refund(RefNum, Ledger.FormatAmount(Amount));
                case "cc:void": return Void(RefNum);
                case "cc:adjust": return Adjust();
                default:
                    Begin();
                    return Fail("Unknown command: " + Command);
            }
        }

        /// <summary>Voids a transaction of the open batch.</summary>
        public bool Void(string refNum)
        {
            if (!Begin()) return false;
            lock (Ledger.Sync)
            {
                var entry = Ledger.Find(refNum);
                var error = Unusable(entry);
                if (error != null) return Fail(error);
                entry.Voided = true;
                return Approve(entry, entry.RefNum, entry.Amount);
            }
        }

        /// <summary>Refunds part or all (empty amount) of a settled-type original; books a credit.</summary>
        public bool Refund(string refNum, string amount)
        {
            if (!Begin()) return false;
            lock (Ledger.Sync)
            {
                var entry = Ledger.Find(refNum);
                if (entry == null) return Fail("Transaction not found");
                if (entry.Voided) return Fail("Transaction was voided");
                if (entry.Kind == EntryKind.Credit) return Fail("A credit cannot be refunded");
                if (!entry.Captured) return Fail("Authorization was never captured");
                var left = entry.Amount - entry.Refunded;
                decimal value = left;
                if (!string.IsNullOrWhiteSpace(amount) && !Ledger.TryParseAmount(amount, out value))
                    return Fail("Invalid amount");
                if (value <= 0 || value > left) return Fail("Amount exceeds what is left of the original");
                entry.Refunded += value;
                var credit = Ledger.Add(EntryKind.Credit, value, entry.CardNumber, null);
                return Approve(credit, credit.RefNum, value);
            }
        }

        /// <summary>Captures an auth-only transaction for its authorized amount, into the open batch.</summary>
        public bool Capture(string refNum)
        {
            if (!Begin()) return false;
            lock (Ledger.Sync)
            {
                var entry = Ledger.Find(refNum);
                if (entry == null) return Fail("Transaction not found");
                if (entry.Voided) return Fail("Transaction was voided");
                if (entry.Kind != EntryKind.AuthOnly) return Fail("Transaction is not an authorization");
                if (entry.Captured) return Fail("Authorization already captured");
                entry.Captured = true;
                entry.Batch = Ledger.OpenBatch;
                return Approve(entry, entry.RefNum, entry.Amount);
            }
        }

        /// <summary>
        /// Closes the open batch ("0" or its number) and reports what settled in it; null (and
        /// an error result) for any other batch.
        /// </summary>
        public CloseBatchResult CloseBatch(string batchRef)
        {
            if (!Begin()) return null;
            var result = Ledger.Close(batchRef, out var closed);
            if (result == null)
            {
                Fail("Batch not open: " + batchRef);
                return null;
            }
            ResultCode = "A";
            Result = "Approved";
            _batch = closed.ToString(CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>cc:adjust: RefNum's transaction gets Amount as its new total, of which Tip is tip.</summary>
        private bool Adjust()
        {
            if (!Begin()) return false;
            lock (Ledger.Sync)
            {
                var entry = Ledger.Find(RefNum);
                var error = Unusable(entry);
                if (error != null) return Fail(error);
                if (entry.Kind == EntryKind.Credit) return Fail("A credit cannot be adjusted");
                if (Amount <= 0 || Tip < 0 || Tip > Amount) return Fail("Invalid amount");
                entry.Amount = Amount;
                entry.Tip = Tip;
                return Approve(entry, entry.RefNum, Amount);
            }
        }

        private bool Charge(EntryKind kind, string authCode)
        {
            if (!Begin()) return false;
            if (Amount <= 0) return Fail("Invalid amount");
            var error = Ledger.ReadCard(CardNumber, CardExp, out var pan, out var expiry);
            if (error != null) return Fail(error);
            Ledger.CheckAddress(AvsStreet, AvsZip, out var avsCode, out var avsText);
            AvsResultCode = avsCode;
            AvsResult = avsText;
            var hasCvv = !string.IsNullOrWhiteSpace(Cvv2);
            Cvv2ResultCode = hasCvv ? "M" : "P";
            Cvv2Result = hasCvv ? "Match" : "Not processed";
            if (Ledger.Expired(expiry))
            {
                ResultCode = "D";
                Result = "Declined";
                ErrorMesg = "Expired card";
                return false;
            }
            var entry = Ledger.Add(kind, Amount, pan, authCode);
            return Approve(entry, entry.RefNum, Amount);
        }

        /// <summary>Why a transaction cannot be voided or adjusted, or null when it can.</summary>
        private static string Unusable(LedgerEntry entry)
        {
            if (entry == null) return "Transaction not found";
            if (entry.Voided) return "Transaction already voided";
            if (entry.Batch != Ledger.OpenBatch) return "Transaction already settled";
            return null;
        }

        /// <summary>Clears the last result; refuses a call without a source key.</summary>
        private bool Begin()
        {
            ResultCode = Result = ErrorMesg = AuthCode = AvsResult = AvsResultCode = string.Empty;
            Cvv2Result = Cvv2ResultCode = ResultRefNum = ProcRefNum = string.Empty;
            AuthAmount = Ledger.FormatAmount(0);
            IsDuplicate = false;
            _batch = null;
            return !string.IsNullOrWhiteSpace(SourceKey) || Fail("Invalid source key");
        }

        private bool Fail(string message)
        {
            ResultCode = "E";
            Result = "Error";
            ErrorMesg = message;
            return false;
        }

        private bool Approve(LedgerEntry entry, string refNum, decimal amount)
        {
            ResultCode = "A";
            Result = "Approved";
            AuthCode = entry.AuthCode;
            AuthAmount = Ledger.FormatAmount(amount);
            ResultRefNum = refNum;
            ProcRefNum = entry.ProcRefNum;
            _batch = entry.Batch.ToString(CultureInfo.InvariantCulture);
            return true;
        }
    }
}
