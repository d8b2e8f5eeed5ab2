namespace Messaging.Messages
{
    /// <summary>The loaded device driver should let go of its device.</summary>
    public class DisposeDevice
    {}
}
