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

        public static bool isCredit(this string transType)
        {
            return transType != null && transType.StartsWith("Credit", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Void and the gift voids (GiftVoid, GiftVoidRedeem, GiftVoidAddValue).</summary>
        public static bool isVoid(this string transType)
        {
            return transType != null && transType.IndexOf("Void", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool isAddTip(this string transType)
        {
            return transType != null && transType.EndsWith("AddTip", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>CreditReturn, DebitReturn and ACHReturn.</summary>
        public static bool isReturn(this string transType)
        {
            return transType != null && transType.EndsWith("Return", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>CreditSale, DebitSale and ACHSale.</summary>
        public static bool IsSale(this string transType)
        {
            return transType != null && transType.EndsWith("Sale", StringComparison.OrdinalIgnoreCase);
        }

        private static readonly string[] CustomerTransactions =
        {
            "AddCheckPayment", "AddCreditPayment", "UpdatePayments", "DeletePayment", "DeleteCustomer",
            "UpdateExpirationDate", "SchedulePayments", "GetCustomerRef"
        };

        /// <summary>The commands on a stored customer's record (payments, expiry date), which no device runs.</summary>
        public static bool IsCustomerTransaction(this string transType)
        {
            return transType != null && Array.Exists(CustomerTransactions, t => t.Equals(transType.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
