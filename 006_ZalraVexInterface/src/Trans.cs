using System;

namespace ZalraVex.Interface
{
    /// <summary>Kinds of transaction, told from the TransType the POS sends (for example "GiftRedeem").</summary>
    public static partial class Trans
    {
        public static bool isGift(string transType)
        {
            return transType != null && transType.StartsWith("Gift", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The reference does not tell a gift transaction from another in this tree's formats, so
        /// only the type decides; the form with the reference serves callers that hold both.
        /// </summary>
        public static bool isGift(string transType, string uniqueTransRef)
        {
            return isGift(transType);
        }

        public static bool isDebit(this string transType)
        {
            return transType != null && transType.StartsWith("Debit", StringComparison.OrdinalIgnoreCase);
        }
    }
}
