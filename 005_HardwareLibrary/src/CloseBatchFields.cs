/*
 * Holds a closed batch's counts and settled and submitted amounts for credit, debit and gift
 * cards.
 */
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The totals of a closed batch, by card kind.</summary>
    public class CloseBatchFields : ICloseBatchFields
    {
        public int CreditCount { get; set; }
        public decimal CreditSettled { get; set; }
        public decimal CreditSubmitted { get; set; }
        /// <summary>
        /// The result messages start empty rather than null. Gift cards have no result message.
        /// </summary>
        public string CreditResultMessage { get; set; } = "";
        public int DebitCount { get; set; }
        public decimal DebitSettled { get; set; }
        public decimal DebitSubmitted { get; set; }
        public string DebitResultMessage { get; set; } = "";
        public int GiftCount { get; set; }
        public decimal GiftSettled { get; set; }
        public decimal GiftSubmitted { get; set; }
    }
}
