using System;

namespace ZalraVex.Interface
{
    // Transaction-type tests the EI server's listener and screens use.
    public static partial class Trans
    {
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
