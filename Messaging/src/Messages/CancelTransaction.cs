namespace Messaging.Messages
{
    /// <summary>The device ended the transaction without a result: the transaction screen closes as cancelled.</summary>
    public class CancelTransaction
    {
    }
}
