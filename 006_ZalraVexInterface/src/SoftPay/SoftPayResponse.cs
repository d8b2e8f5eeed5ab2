/*
 * Parses a SoftPay response once, in the constructor, into read-only properties. The text is split
 * into Name=Value parts and stored in a case-insensitive dictionary. Each property then reads the
 * field of its own name, falling back to "", 0 or Unknown when the field is missing or does not
 * parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZalraVex.Interface.SoftPay
{
    /// <summary>How the card was read on the VeriFone SoftPay pad.</summary>
    public enum EntryIndicator
    {
        Unknown,
        Swiped,
        Manual,
        Chip,
        Contactless,
    }

    /// <summary>
    /// A VeriFone SoftPay transaction response: "Name=Value" fields separated by FS (0x1C), line
    /// breaks or '|'. Amounts are in dollars; a missing ErrorCode means no error.
    /// </summary>
    public class SoftPayResponse
    {
        public SoftPayResponse(string text)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Null text yields no fields, so every property keeps its fallback.
            foreach (var part in (text ?? string.Empty).Split(new[] { '\x1C', '\r', '\n', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = part.IndexOf('=');
                // Parts with no '=' or starting with '=' are skipped. Only the first '=' splits,
                // so "ApprovalCode=A=1" gives "A=1". A repeated name keeps its last value.
                if (equals > 0) fields[part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
            }

            string Get(string name) => fields.TryGetValue(name, out var v) ? v : string.Empty;
            // NumberStyles.Number accepts "1,012.50" as 1012.50 but not a currency sign, so "$5"
            // gives 0.
            decimal Amount(string name) => decimal.TryParse(Get(name), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;

            ErrorCode = int.TryParse(Get(nameof(ErrorCode)), out var code) ? code : 0;
            ErrorText = Get(nameof(ErrorText));
            TotalAmount = Amount(nameof(TotalAmount));
            DiffAmountDue = Amount(nameof(DiffAmountDue));
            // Enum.TryParse also takes numeric text, so "3" gives Chip.
            EntryIndicator = Enum.TryParse(Get(nameof(EntryIndicator)), true, out EntryIndicator entry) ? entry : EntryIndicator.Unknown;
            CardAccountNumber = Get(nameof(CardAccountNumber));
            CardType = Get(nameof(CardType));
            ApprovalCode = Get(nameof(ApprovalCode));
            CardExpirationDate = Get(nameof(CardExpirationDate));
            DeclineCode = Get(nameof(DeclineCode));
        }

        public int ErrorCode { get; }
        public string ErrorText { get; }
        public decimal TotalAmount { get; }
        public decimal DiffAmountDue { get; }
        public EntryIndicator EntryIndicator { get; }
        public string CardAccountNumber { get; }
        public string CardType { get; }
        public string ApprovalCode { get; }
        public string CardExpirationDate { get; }
        public string DeclineCode { get; }
    }
}
