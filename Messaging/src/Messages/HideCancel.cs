namespace Messaging.Messages
{
    /// <summary>The screen should hide its Cancel button.</summary>
    public class HideCancel
    {}
}
