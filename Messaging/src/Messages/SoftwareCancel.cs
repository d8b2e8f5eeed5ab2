namespace Messaging.Messages
{
    /// <summary>The device should cancel what it is doing (user pressed Cancel).</summary>
    public class SoftwareCancel
    {}
}
