namespace EmergepayIntegration.Interfaces
{
    /// <summary>
    /// The ITransactionRequest interface.
    /// </summary>
    public interface ITransactionRequest
    {
       /// <summary>
       /// Gets or sets the Transaction Data.
       /// </summary>
        object transactionData { get; set; }
    }
}
