namespace Messaging.Messages
{
    /// <summary>Sent when a transaction has finished.</summary>
    public class TransactionComplete
    {
    }
}
