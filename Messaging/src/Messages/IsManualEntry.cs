namespace Messaging.Messages
{
    /// <summary>Whether the card is being keyed in.</summary>
    public class IsManualEntry
    {
        public bool isManualEntry { get; set; }
    }
}
