namespace Messaging.Messages
{
    /// <summary>The current device operation is to be abandoned.</summary>
    public class AbortCurrent
    {
    }
}
