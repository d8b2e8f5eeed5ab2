namespace Messaging.Messages
{
    /// <summary>The PAX device should start the card read again after an error.</summary>
    public class ReactivateOnPaxDeviceSwipeError
    {}
}
