namespace ZalraVex.Interface
{
    /// <summary>The tag names of a PAX request's extended data (ExtData), each spelled as the terminal reads it.</summary>
    public static class XmlTags
    {
        public const string ReportStatus = "ReportStatus";
        public const string Token = "Token";
        public const string ExpDate = "ExpDate";
        public const string CardType = "CardType";
        public const string SignatureCapture = "SignatureCapture";
        public const string GlobalUID = "GlobalUID";
        public const string TokenRequest = "TokenRequest";
        public const string TipRequest = "TipRequest";
        public const string Account = "Account";
        public const string CustomerCode = "CustomerCode";
        public const string MerchantTaxID = "MerchantTaxID";
        public const string DestinationZipCode = "DestinationZipCode";
        public const string ProductDescription = "ProductDescription";
        public const string CVV = "CVV";
        public const string MOTOECommerceOrderNum = "MOTOECommerceOrderNum";
    }
}
