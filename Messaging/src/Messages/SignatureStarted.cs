namespace Messaging.Messages
{
    /// <summary>The device has started taking the customer's signature.</summary>
    public class SignatureStarted
    {
    }
}
