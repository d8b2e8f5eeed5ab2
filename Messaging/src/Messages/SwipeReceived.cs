namespace Messaging.Messages
{
    /// <summary>A card swipe was read.</summary>
    public class SwipeReceived
    {
        public string Swipe { get; set; }
    }
}
