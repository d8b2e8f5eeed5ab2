namespace Messaging.Messages
{
    /// <summary>A swipe was read only in part.</summary>
    public class IncompleteSwipe
    {}
}
