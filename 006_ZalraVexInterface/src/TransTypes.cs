namespace ZalraVex.Interface
{
    /// <summary>The transaction types (the EI commands' names) as the device drivers compare them.</summary>
    public static class TransTypes
    {
        public const string CreditSale = "CreditSale";
        public const string DebitSale = "DebitSale";
        public const string CreditForce = "CreditForce";
        public const string CreditAuth = "CreditAuth";
        public const string CreditReturn = "CreditReturn";
        public const string Void = "Void";
        public const string CreditAddTip = "CreditAddTip";
        public const string CreditSaveCard = "CreditSaveCard";
        public const string GiftAddValue = "GiftAddValue";
        public const string GiftBalance = "GiftBalance";
        public const string GiftClose = "GiftClose";
        public const string GiftRedeem = "GiftRedeem";
        public const string GiftRedeemMax = "GiftRedeemMax";
        public const string GiftVoid = "GiftVoid";
        public const string GiftVoidAddValue = "GiftVoidAddValue";
        public const string GiftVoidRedeem = "GiftVoidRedeem";
        public const string RequestSignature = "RequestSignature";
    }
}
