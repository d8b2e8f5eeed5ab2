// Stand-in for the PAX POSLink SDK: local (terminal-side) report requests and responses, as the
// MT30-S driver uses them. Amounts are cents.
namespace POSLink
{
    public class ReportRequest
    {
        public int PaymentType { get; set; }
        public int EDCType { get; set; }
        public int CardType { get; set; }
        public int TransType { get; set; }
        /// <summary>The record asked for; empty asks for all records of the open batch.</summary>
        public string RefNum { get; set; } = string.Empty;
        public string ExtData { get; set; } = string.Empty;

        public int ParsePaymentType(string paymentType) => Codes.Parse(Codes.PaymentType, paymentType);
        public int ParseEDCType(string edcType) => Codes.Parse(Codes.Edc, edcType);
        public int ParseCardType(string cardType) => Codes.Parse(Codes.CardType, cardType);
        public int ParseTransType(string transType) => Codes.Parse(Codes.ReportTrans, transType);
    }

    /// <summary>One record of the terminal (detail report) or the open batch's totals (total report).</summary>
    public class ReportResponse
    {
        public string ResultCode { get; set; } = string.Empty;
        public string ResultTxt { get; set; } = string.Empty;
        public string RefNum { get; set; } = string.Empty;
        public string AuthCode { get; set; } = string.Empty;
        public string ApprovedAmount { get; set; } = string.Empty;
        public string ECRRefNum { get; set; } = string.Empty;
        public string ExtData { get; set; } = string.Empty;
        public string BogusAccountNum { get; set; } = string.Empty;
        public string BatchNum { get; set; } = string.Empty;
        public string CardType { get; set; } = string.Empty;
        public string CvResponse { get; set; } = string.Empty;
        public string ExtraBalance { get; set; } = string.Empty;
        public string HostCode { get; set; } = string.Empty;
        public string HostResponse { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string RemainingBalance { get; set; } = string.Empty;
        public string Timestamp { get; set; } = string.Empty;
        /// <summary>Number of records that matched (detail) or were counted (total).</summary>
        public string TotalRecord { get; set; } = string.Empty;
        /// <summary>Total report: net amount of the open batch (sales less returns).</summary>
        public string TransTotal { get; set; } = string.Empty;
    }
}
