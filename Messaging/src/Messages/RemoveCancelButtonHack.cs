namespace Messaging.Messages
{
    /// <summary>The screen should drop its Cancel button for the rest of the transaction.</summary>
    public class RemoveCancelButtonHack
    {}
}
