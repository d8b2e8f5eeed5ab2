using System;
using System.Linq;

namespace ZalraVex.Interface
{
    /// <summary>
    /// Card type codes, as the EI server reports them in AccountCardType: VS (Visa), MC
    /// (Mastercard), AX (American Express), DC (Discover), JC (JCB), CU (UnionPay); XX unknown.
    /// </summary>
    public static class CardTypeParser
    {
        public const string Unknown = "XX";

        /// <summary>
        /// The card type of a card number or its first digits (BIN). "" when the digits do not
        /// tell, or XX with returnUnknown.
        /// </summary>
        public static string GetCardType(this string bin, bool returnUnknown = false)
        {
            var digits = new string((bin ?? "").Trim().TakeWhile(char.IsDigit).ToArray());
            int Lead(int count) => digits.Length >= count ? int.Parse(digits.Substring(0, count)) : -1;

            string type = "";
            if (Lead(2) == 34 || Lead(2) == 37) type = "AX";
            else if (Lead(1) == 4) type = "VS";
            else if ((Lead(2) >= 51 && Lead(2) <= 55) || (Lead(4) >= 2221 && Lead(4) <= 2720)) type = "MC";
            else if (Lead(4) == 6011 || Lead(2) == 65 || (Lead(3) >= 644 && Lead(3) <= 649)) type = "DC";
            else if (Lead(4) >= 3528 && Lead(4) <= 3589) type = "JC";
            else if (Lead(2) == 62) type = "CU";

            return type == "" && returnUnknown ? Unknown : type;
        }

        /// <summary>The card type of account data that is not XML: a typed card number or a track 1 / track 2 swipe.</summary>
        public static string GetNonXmlCardType(this string accountData)
        {
            var data = (accountData ?? "").Trim();
            if (data.StartsWith(Swipe.T1_START)) data = data.Substring(1).TrimStart('B', 'b');
            else if (data.StartsWith(Swipe.T2_START)) data = data.Substring(1);
            // The card number runs up to the track's field separator ('^' or '=').
            return GetCardType(new string(data.TakeWhile(c => char.IsDigit(c) || c == ' ' || c == '-').Where(char.IsDigit).ToArray()));
        }

        /// <summary>The card type of a PAX device's code (01 Visa, 02 Mastercard, 03 Amex, 04 Discover, 07 JCB); XX for any other.</summary>
        public static string ParseS80CardType(this string paxCardType)
        {
            switch ((paxCardType ?? "").Trim())
            {
                case "01": return "VS";
                case "02": return "MC";
                case "03": return "AX";
                case "04": return "DC";
                case "07": return "JC";
                default: return Unknown;
            }
        }

        /// <summary>A card type as the PAX device's code, for the CardType of a request; 99 (other) when it has none.</summary>
        public static string ReverseCardTypeLookup(string cardType)
        {
            switch ((cardType ?? "").Trim().ToUpperInvariant())
            {
                case "VS": return "01";
                case "MC": return "02";
                case "AX": return "03";
                case "DC": return "04";
                case "JC": return "07";
                default: return "99";
            }
        }

        /// <summary>The card type of the card brand the payment gateway names (for example "Visa" or "American Express"); XX for another.</summary>
        public static string ParseUsaEpayCardType(this string gatewayCardType) => ParseBrandName(gatewayCardType);

        /// <summary>The card type of a Clover payment's brand (VISA, MC, AMEX, DISCOVER, JCB, CHINA_UNION_PAY; UNKNOWN); XX for another.</summary>
        public static string ParseCloverCardType(string cloverCardType) => ParseBrandName(cloverCardType);

        /// <summary>The card type of the brand a TransLink device names (for example "Visa" or "MasterCard"); XX for another.</summary>
        public static string ParseTransLinkCardType(string transLinkCardType) => ParseBrandName(transLinkCardType);

        /// <summary>
        /// The card type of a VeriFone SoftPay response: by the brand it names, else by the card
        /// number's first digits; XX when neither tells.
        /// </summary>
        public static string GetCardType(SoftPay.SoftPayResponse response)
        {
            var byName = ParseBrandName(response.CardType);
            return byName != Unknown ? byName : GetCardType(response.CardAccountNumber, true);
        }

        private static string ParseBrandName(string brand)
        {
            var name = (brand ?? "").Trim().ToUpperInvariant();
            if (name.StartsWith("VISA") || name == "V") return "VS";
            if (name.StartsWith("MASTER") || name == "M" || name == "MC") return "MC";
            if (name.StartsWith("AMEX") || name.StartsWith("AMERICAN") || name == "A") return "AX";
            if (name.StartsWith("DISC") || name == "DS") return "DC";
            if (name.StartsWith("JCB") || name == "J") return "JC";
            if (name.StartsWith("UNION") || name.StartsWith("CHINA") || name == "CUP") return "CU";
            return Unknown;
        }
    }
}
