namespace Messaging.Messages
{
    /// <summary>The PAX device should start the gift transaction again after an error.</summary>
    public class ReactivateOnPaxDeviceGiftError
    {}
}
