// Stand-in (not the vendor's SDK): what USAePay.CloseBatch reports for the batch it closed.
namespace USAePayAPI
{
    public class CloseBatchResult
    {
        /// <summary>Transactions settled in the batch (voids and uncaptured auths left out).</summary>
        public int TransactionCount { get; internal set; }

        /// <summary>Settled amount: sales and captures less credits.</summary>
        public decimal Total { get; internal set; }
    }
}
