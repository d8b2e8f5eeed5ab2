using System.Linq;
using ZalraVex.Interface;
using ZalraVex.Interface.DTO;

namespace HardwareLibrary
{
    /// <summary>
    /// The card-brand lookup the drivers ask when CardTypeParser cannot tell a card's type from
    /// its BIN: it knows the ranges of the brands that are accepted on another brand's network
    /// (Diners Club and RuPay on Discover's, Maestro on Mastercard's).
    /// </summary>
    public class PaymentServiceLayer : IPaymentServiceLayer
    {
        // Card type, and the BIN ranges (first digits, from-to inclusive) that carry it.
        private static readonly (string CardType, int Digits, int From, int To)[] Ranges =
        {
            ("DC", 3, 300, 305),   // Diners Club International
            ("DC", 4, 3095, 3095),
            ("DC", 2, 36, 36),
            ("DC", 2, 38, 39),
            ("DC", 2, 60, 60),     // RuPay
            ("DC", 2, 81, 82),
            ("DC", 3, 508, 508),
            ("MC", 2, 50, 50),     // Maestro
            ("MC", 2, 56, 58),
            ("MC", 4, 6304, 6304),
            ("MC", 4, 6759, 6759),
            ("MC", 4, 6761, 6763),
        };

        /// <summary>The card type of the BIN; CardTypeParser's where it knows one, else the ranges above; null when unknown.</summary>
        public CardTypeInfo GetCardTypeInfo(string bin)
        {
            var digits = new string((bin ?? "").Trim().TakeWhile(char.IsDigit).ToArray());
            if (digits.Length == 0) return null;

            var known = digits.GetCardType();
            if (!string.IsNullOrEmpty(known)) return new CardTypeInfo { CardType = known };

            foreach (var range in Ranges)
            {
                if (digits.Length < range.Digits) continue;
                var lead = int.Parse(digits.Substring(0, range.Digits));
                if (lead >= range.From && lead <= range.To) return new CardTypeInfo { CardType = range.CardType };
            }
            return null;
        }
    }
}
