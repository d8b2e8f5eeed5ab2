namespace Messaging.Messages
{
    /// <summary>Whether the reply should carry the short token.</summary>
    public class UseShortTokenMessage
    {
        public bool UseShortToken { get; set; }
    }
}
