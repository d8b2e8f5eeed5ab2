namespace Messaging.Messages
{
    /// <summary>The running transaction should be cancelled.</summary>
    public class CancelTransaction
    {}
}
