using System;

namespace ZalraVex.Interface
{
    // Transaction-type tests the EI server's listener and screens use.
    public static partial class Trans
    {
        public static bool isVoid(this string transType) =>
            transType != null && (transType.Equals("Void", StringComparison.OrdinalIgnoreCase) || transType.EndsWith("Void", StringComparison.OrdinalIgnoreCase));

        public static bool isReturn(string transType) =>
            transType != null && transType.EndsWith("Return", StringComparison.OrdinalIgnoreCase);

        public static bool isCredit(string transType) =>
            transType != null && transType.StartsWith("Credit", StringComparison.OrdinalIgnoreCase);

        public static bool isACH(string transType) =>
            transType != null && transType.StartsWith("ACH", StringComparison.OrdinalIgnoreCase);

        /// <summary>Approved money movements that a void can take back (not voids, balances or saves).</summary>
        public static bool isVoidable(string transType)
        {
            switch (transType)
            {
                case "CreditSale":
                case "CreditAuth":
                case "CreditForce":
                case "CreditReturn":
                case "CreditAddTip":
                case "DebitSale":
                case "DebitReturn":
                case "GiftRedeem":
                case "GiftRedeemMax":
                case "GiftAddValue":
                case "ACHSale":
                case "ACHReturn":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The customer-vault commands, which carry CustomerFields.</summary>
        public static bool IsCustomerTransaction(string transType)
        {
            switch (transType)
            {
                case "UpdatePayments":
                case "UpdateCustomer":
                case "AddCheckPayment":
                case "AddCreditPayment":
                case "DeleteCustomer":
                case "DeletePayment":
                case "UpdateExpirationDate":
                case "SchedulePayments":
                case "GetCustomerRef":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>A screen title for the type: "CreditSale" gives "Credit Sale".</summary>
        public static string getTransCaption(string transType)
        {
            if (string.IsNullOrEmpty(transType)) return string.Empty;
            if (transType.StartsWith("ACH", StringComparison.Ordinal)) return "ACH " + getTransCaption(transType.Substring(3));
            var caption = new System.Text.StringBuilder();
            foreach (var c in transType)
            {
                if (char.IsUpper(c) && caption.Length > 0) caption.Append(' ');
                caption.Append(c);
            }
            return caption.ToString();
        }
    }
}
