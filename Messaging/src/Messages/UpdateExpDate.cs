namespace Messaging.Messages
{
    /// <summary>The card expiry is known.</summary>
    public class UpdateExpDate
    {
        public string ExpDate { get; set; }
    }
}
