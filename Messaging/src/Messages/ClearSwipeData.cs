namespace Messaging.Messages
{
    /// <summary>Swipe data held for the transaction should be cleared.</summary>
    public class ClearSwipeData
    {}
}
