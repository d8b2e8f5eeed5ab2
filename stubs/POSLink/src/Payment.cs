// Stand-in for the PAX POSLink SDK: payment requests (sale, auth, post/force auth, return, void,
// adjust, tokenize) and their responses, as the MT30-S driver uses them. Amounts are cents.
namespace POSLink
{
    public class PaymentRequest
    {
        public int TenderType { get; set; }
        public int TransType { get; set; }
        public string Amount { get; set; } = string.Empty;
        public string TipAmt { get; set; } = string.Empty;
        public string TaxAmt { get; set; } = string.Empty;
        public string ECRRefNum { get; set; } = string.Empty;
        public string ExtData { get; set; } = string.Empty;
        public string AuthCode { get; set; } = string.Empty;
        public string OrigRefNum { get; set; } = string.Empty;
        public string PONum { get; set; } = string.Empty;
        public string Street { get; set; } = string.Empty;
        public string Zip { get; set; } = string.Empty;

        public int ParseTenderType(string tenderType) => Codes.Parse(Codes.Tender, tenderType);
        public int ParseTransType(string transType) => Codes.Parse(Codes.PaymentTrans, transType);
    }

    public class PaymentResponse
    {
        public string ResultCode { get; internal set; } = string.Empty;
        public string ResultTxt { get; internal set; } = string.Empty;
        public string Message { get; internal set; } = string.Empty;
        public string HostCode { get; internal set; } = string.Empty;
        public string HostResponse { get; internal set; } = string.Empty;
        public string ApprovedAmount { get; internal set; } = string.Empty;
        public string AuthCode { get; internal set; } = string.Empty;
        public string AvsResponse { get; internal set; } = string.Empty;
        public string CardType { get; internal set; } = string.Empty;
        public string CvResponse { get; internal set; } = string.Empty;
        public string ExtraBalance { get; internal set; } = string.Empty;
        public string RawResponse { get; internal set; } = string.Empty;
        public string RefNum { get; internal set; } = string.Empty;
        public string RemainingBalance { get; internal set; } = string.Empty;
        public string RequestedAmount { get; internal set; } = string.Empty;
        /// <summary>Terminal clock, yyyyMMddHHmmss.</summary>
        public string Timestamp { get; internal set; } = string.Empty;
        public string ExtData { get; set; } = string.Empty;
        /// <summary>Last four digits of the card.</summary>
        public string BogusAccountNum { get; set; } = string.Empty;
    }
}
