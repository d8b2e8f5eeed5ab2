namespace RentaLia.Interfaces
{
    /// <summary>
    /// The gateway's answer to one Emergepay transaction (EmergepayIntegration.EmergepayPaymentResponse):
    /// ResultStatus and ResultMessage say how it went; the rest is the transaction as the gateway
    /// recorded it, amounts as text.
    /// </summary>
    public interface IEmergepayPaymentResponse
    {
        string UniqueTransId { get; }
        string BatchNumber { get; }
        string ResultMessage { get; }
        bool ResultStatus { get; }
        string ApprovalNumberResult { get; }
        string AmountProcessed { get; }
        string Amount { get; }
        string AmountTipped { get; }
        string AmountBalance { get; }
        string TransactionReference { get; }
        string AvsResponseCode { get; }
        string AvsResponseText { get; }
        string CvvResponseCode { get; }
        string CvvResponseText { get; }
        string AccountCardType { get; }
        string AccountExpiryDate { get; }
        string TransactionType { get; }
        string BillingName { get; }
        string MaskedAccount { get; }
        string AccountEntryMethod { get; }
        string ExternalTransactionId { get; }
        string Cashier { get; }
    }
}
