namespace Messaging.Messages
{
    /// <summary>The cashier cancelled the transaction on the EI server's screen: the device stops what it is doing.</summary>
    public class SoftwareCancel
    {
    }
}
