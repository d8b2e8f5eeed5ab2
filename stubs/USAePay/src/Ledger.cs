// Stand-in (not the vendor's SDK): the gateway's book of transactions, kept in memory for the
// process and shared by the stand-in gateway client (USAePayAPI.USAePay) and the stand-in terminal
// middleware (PaymentEngine), so that a void, capture, refund or tip adjust made through the gateway
// finds a sale taken on the terminal, and a batch close counts both.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace USAePayAPI
{
    internal enum EntryKind { Sale, AuthOnly, Credit }

    internal sealed class LedgerEntry
    {
        public string RefNum;
        public EntryKind Kind;
        public decimal Amount;
        public decimal Tip;
        public decimal Refunded;
        public string AuthCode;
        public string ProcRefNum;
        public string CardNumber;
        public int Batch;
        public bool Captured;
        public bool Voided;

        /// <summary>Counted at batch close: not voided, and an auth only once captured.</summary>
        public bool Settles => !Voided && (Kind != EntryKind.AuthOnly || Captured);
    }

    internal static class Ledger
    {
        public static readonly object Sync = new object();
        private static readonly Dictionary<string, LedgerEntry> Entries = new Dictionary<string, LedgerEntry>();
        // Reference numbers start from the clock so a new process does not reuse old ones.
        private static long _lastRefNum = DateTimeOffset.UtcNow.ToUnixTimeSeconds() * 1000;
        private static int _openBatch = 1;

        public static int OpenBatch { get { lock (Sync) return _openBatch; } }

        public static LedgerEntry Add(EntryKind kind, decimal amount, string cardNumber, string authCode)
        {
            lock (Sync)
            {
                var refNum = (++_lastRefNum).ToString(CultureInfo.InvariantCulture);
                var entry = new LedgerEntry
                {
                    RefNum = refNum,
                    Kind = kind,
                    Amount = amount,
                    CardNumber = cardNumber,
                    AuthCode = string.IsNullOrEmpty(authCode) ? (_lastRefNum % 1000000).ToString("D6") : authCode,
                    ProcRefNum = "P" + refNum,
                    Batch = _openBatch,
                    Captured = kind != EntryKind.AuthOnly
                };
                Entries[refNum] = entry;
                return entry;
            }
        }

        public static LedgerEntry Find(string refNum)
        {
            lock (Sync)
                return refNum != null && Entries.TryGetValue(refNum, out var entry) ? entry : null;
        }

        /// <summary>
        /// Closes the open batch ("0" or its number): counts what settles in it, credits taken off
        /// the total, and opens the next batch. Returns null for any other batch.
        /// </summary>
        public static CloseBatchResult Close(string batchRef, out int closedBatch)
        {
            lock (Sync)
            {
                closedBatch = _openBatch;
                if (batchRef != "0" && batchRef != _openBatch.ToString(CultureInfo.InvariantCulture))
                    return null;
                var settled = Entries.Values.Where(e => e.Batch == _openBatch && e.Settles).ToList();
                _openBatch++;
                return new CloseBatchResult
                {
                    TransactionCount = settled.Count,
                    Total = settled.Sum(e => e.Kind == EntryKind.Credit ? -e.Amount : e.Amount)
                };
            }
        }

        public static string FormatAmount(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

        public static bool TryParseAmount(string text, out decimal amount) =>
            decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out amount) ||
            decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);

        /// <summary>Address check from what was sent: both parts, postal code only, street only, or none.</summary>
        public static void CheckAddress(string street, string zip, out string code, out string text)
        {
            bool hasStreet = !string.IsNullOrWhiteSpace(street), hasZip = !string.IsNullOrWhiteSpace(zip);
            code = hasStreet && hasZip ? "Y" : hasZip ? "Z" : hasStreet ? "A" : string.Empty;
            text = hasStreet && hasZip ? "Street and postal code match"
                : hasZip ? "Postal code matches, street not checked"
                : hasStreet ? "Street matches, postal code not checked"
                : "Address not checked";
        }

        /// <summary>
        /// Takes the card number and expiry (MMYY) from a keyed number or from swiped track 1/2 data,
        /// and checks the number's length and Luhn digit. Returns an error text, or null when valid.
        /// </summary>
        public static string ReadCard(string cardNumber, string cardExp, out string pan, out string expiry)
        {
            pan = (cardNumber ?? string.Empty).Trim();
            expiry = (cardExp ?? string.Empty).Replace("/", string.Empty).Trim();
            if (pan.StartsWith("%B") || pan.StartsWith(";"))
            {
                // Track 1: %B<pan>^<name>^<YYMM>...  Track 2: ;<pan>=<YYMM>...
                var track1 = pan.StartsWith("%B");
                var fields = pan.Substring(track1 ? 2 : 1).Split(track1 ? '^' : '=');
                var dates = fields.Length > (track1 ? 2 : 1) ? fields[track1 ? 2 : 1] : string.Empty;
                pan = fields[0];
                if (dates.Length >= 4) expiry = dates.Substring(2, 2) + dates.Substring(0, 2);
            }
            pan = pan.Replace(" ", string.Empty).Replace("-", string.Empty);
            if (pan.Length < 12 || pan.Length > 19 || !pan.All(char.IsDigit) || !LuhnValid(pan))
                return "Invalid card number";
            if ((expiry.Length != 4 && expiry.Length != 6) || !expiry.All(char.IsDigit))
                return "Invalid expiration date";
            var month = int.Parse(expiry.Substring(0, 2));
            var year = int.Parse(expiry.Substring(2));
            if (month < 1 || month > 12)
                return "Invalid expiration date";
            if (year < 100) year += 2000;
            expiry = expiry.Substring(0, 2) + (year % 100).ToString("D2");
            return null;
        }

        public static bool Expired(string expiryMmyy)
        {
            var month = int.Parse(expiryMmyy.Substring(0, 2));
            var year = 2000 + int.Parse(expiryMmyy.Substring(2, 2));
            return new DateTime(year, month, 1).AddMonths(1) <= DateTime.Today;
        }

        private static bool LuhnValid(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int d = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 1 && (d *= 2) > 9) d -= 9;
                sum += d;
            }
            return sum % 10 == 0;
        }
    }
}
