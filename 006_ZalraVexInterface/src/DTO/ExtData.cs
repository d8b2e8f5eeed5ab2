namespace ZalraVex.Interface.DTO
{
    /// <summary>A PAX device's extended data, as StaticMethods.ParseExtData reads it. Amounts are in cents.</summary>
    public class ExtData
    {
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string SN { get; set; }
        public string BillingName { get; set; }
        public string SignatureStatusNum { get; set; }
        public string CardBin { get; set; }
        public string EDCType { get; set; }
        public string Token { get; set; }
        public string BatchNum { get; set; }
        public string GlobalUID { get; set; }
        public string ExpDate { get; set; }
        public string AID { get; set; }
        public string TVR { get; set; }
        public string TSI { get; set; }
        /// <summary>The EMV cardholder verification method; -1 when the device reports none.</summary>
        public int CVM { get; set; }
        /// <summary>2 for an FSA (healthcare) card.</summary>
        public int ProgramType { get; set; }
        public int EntryMethod { get; set; }
        public decimal TipAmount { get; set; }
        public decimal CashBackAmount { get; set; }
        public decimal AmountDue { get; set; }
    }
}
