namespace Messaging.Messages
{
    /// <summary>A different PIN pad was selected in Setup.</summary>
    public class DeviceSelected
    {}
}
