namespace ServerlessGiftIntegration
{
    /// <summary>
    /// The serverless gift-card service (CommunicationFields' ServerlessGiftUrl and auth token),
    /// which gift transactions run through when the legacy gift server is off.
    /// </summary>
    public interface IServerlessGift
    {
        /// <summary>The card's balance.</summary>
        ServerlessGiftResult Balance(string cardNumber);
        /// <summary>Takes the amount off the card.</summary>
        ServerlessGiftResult Redeem(string cardNumber, decimal amount, string reference);
        /// <summary>Adds the amount to the card (activating a new card).</summary>
        ServerlessGiftResult AddValue(string cardNumber, decimal amount, string reference);
        /// <summary>Undoes an earlier redeem or add-value by its transaction id.</summary>
        ServerlessGiftResult Void(string transactionId);
    }

    /// <summary>The gift service's answer. Success false carries the reason in Message.</summary>
    public class ServerlessGiftResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>The card's balance after the operation.</summary>
        public decimal Balance { get; set; }
        /// <summary>The amount taken off or added.</summary>
        public decimal Amount { get; set; }
        public string TransactionId { get; set; }
        public string ApprovalCode { get; set; }
    }
}
