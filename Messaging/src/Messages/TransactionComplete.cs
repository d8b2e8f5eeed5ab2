namespace Messaging.Messages
{
    /// <summary>Sent when a transaction has finished.</summary>
    public class TransactionComplete
    {
        /// <summary>True when the device answered (the wait for its result is over).</summary>
        public bool gotResult { get; set; }
    }
}
