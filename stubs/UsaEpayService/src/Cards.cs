// Stand-in for the USAePay customer-vault service (not the real service): the card and bank-account
// rules the stand-in applies to what it is sent.
using System;
using System.Globalization;
using System.Linq;

namespace UsaEpayService
{
    internal static class Cards
    {
        /// <summary>13 to 19 digits with a valid Luhn check digit.</summary>
        public static bool IsValidNumber(string number)
        {
            if (string.IsNullOrEmpty(number) || number.Length < 13 || number.Length > 19 || !number.All(char.IsDigit))
                return false;
            var sum = 0;
            for (var i = 0; i < number.Length; i++)
            {
                var digit = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1) digit = digit * 2 > 9 ? digit * 2 - 9 : digit * 2;
                sum += digit;
            }
            return sum % 10 == 0;
        }

        /// <summary>The gateway's card type code for the number's prefix: V, M, A, DS, J or empty.</summary>
        public static string TypeOf(string number)
        {
            if (string.IsNullOrEmpty(number)) return string.Empty;
            int Prefix(int digits) => number.Length >= digits ? int.Parse(number.Substring(0, digits)) : -1;
            if (number[0] == '4') return "V";
            if ((Prefix(2) >= 51 && Prefix(2) <= 55) || (Prefix(4) >= 2221 && Prefix(4) <= 2720)) return "M";
            if (Prefix(2) == 34 || Prefix(2) == 37) return "A";
            if (Prefix(4) == 6011 || Prefix(2) == 65 || (Prefix(3) >= 644 && Prefix(3) <= 649)) return "DS";
            if (Prefix(2) == 35) return "J";
            return string.Empty;
        }

        /// <summary>All but the last four characters replaced by X, as the vault shows numbers.</summary>
        public static string Mask(string number)
        {
            if (string.IsNullOrEmpty(number)) return number;
            return number.Length <= 4 ? number : new string('X', number.Length - 4) + number.Substring(number.Length - 4);
        }

        public static bool IsMasked(string number) => !string.IsNullOrEmpty(number) && number.Contains("X");

        /// <summary>
        /// An expiration given as MMYY, MMYYYY, MM/YY, MM/YYYY or yyyy-MM, as the vault stores it
        /// (yyyy-MM); null when it is none of these.
        /// </summary>
        public static string NormalizeExpiration(string expiration)
        {
            var text = (expiration ?? string.Empty).Trim();
            string[] formats = { "MMyy", "MMyyyy", "MM/yy", "MM/yyyy", "yyyy-MM", "yyyy-MM-dd" };
            // Two-digit years are this century's.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.Calendar.TwoDigitYearMax = 2099;
            return DateTime.TryParseExact(text, formats, culture, DateTimeStyles.None, out var date)
                ? date.ToString("yyyy-MM", CultureInfo.InvariantCulture)
                : null;
        }

        /// <summary>True when the month of a yyyy-MM expiration has passed.</summary>
        public static bool IsExpired(string vaultExpiration)
        {
            var date = DateTime.ParseExact(vaultExpiration, "yyyy-MM", CultureInfo.InvariantCulture);
            return date.AddMonths(1) <= DateTime.Today;
        }

        /// <summary>Nine digits whose ABA check sum (3-7-1 weights) is a multiple of ten.</summary>
        public static bool IsValidRouting(string routing)
        {
            if (routing == null || routing.Length != 9 || !routing.All(char.IsDigit)) return false;
            int[] weights = { 3, 7, 1, 3, 7, 1, 3, 7, 1 };
            return routing.Select((c, i) => (c - '0') * weights[i]).Sum() % 10 == 0;
        }
    }
}
