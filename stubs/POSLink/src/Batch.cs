// Stand-in for the PAX POSLink SDK: batch requests and responses, as the MT30-S driver uses
// them. Amounts are cents.
namespace POSLink
{
    public class BatchRequest
    {
        public int TransType { get; set; }
        public int EDCType { get; set; }

        public int ParseTransType(string transType) => Codes.Parse(Codes.BatchTrans, transType);
        public int ParseEDCType(string edcType) => Codes.Parse(Codes.Edc, edcType);
    }

    public class BatchResponse
    {
        public string ResultCode { get; internal set; } = string.Empty;
        public string ResultTxt { get; internal set; } = string.Empty;
        public string Message { get; internal set; } = string.Empty;
        public string CreditAmount { get; internal set; } = string.Empty;
        public string CreditCount { get; internal set; } = string.Empty;
        public string DebitAmount { get; internal set; } = string.Empty;
        public string DebitCount { get; internal set; } = string.Empty;
    }
}
