/*
 * Lets code read and fill a closed batch's totals without the concrete class. It holds a count
 * plus settled and submitted amounts for each of credit, debit and gift, and result messages for
 * credit and debit.
 */
namespace ZalraVex.Interface
{
    /// <summary>The totals of a closed batch (HardwareLibrary.CloseBatchFields).</summary>
    public interface ICloseBatchFields
    {
        int CreditCount { get; set; }
        decimal CreditSettled { get; set; }
        decimal CreditSubmitted { get; set; }
        string CreditResultMessage { get; set; }
        int DebitCount { get; set; }
        decimal DebitSettled { get; set; }
        decimal DebitSubmitted { get; set; }
        string DebitResultMessage { get; set; }
        int GiftCount { get; set; }
        decimal GiftSettled { get; set; }
        decimal GiftSubmitted { get; set; }
    }
}
