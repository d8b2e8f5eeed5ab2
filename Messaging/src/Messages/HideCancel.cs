namespace Messaging.Messages
{
    /// <summary>The transaction screen hides its Cancel button (the device has gone past the point of cancelling).</summary>
    public class HideCancel
    {
    }
}
