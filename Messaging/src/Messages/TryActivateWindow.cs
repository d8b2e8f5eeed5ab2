namespace Messaging.Messages
{
    /// <summary>A window should come to the front.</summary>
    public class TryActivateWindow
    {}
}
