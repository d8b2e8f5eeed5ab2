namespace Messaging.Messages
{
    /// <summary>The screen should show its Cancel button.</summary>
    public class DisplayCancel
    {}
}
