namespace Messaging.Messages
{
    /// <summary>The card number is known.</summary>
    public class UpdateCardNumber
    {
        public string CardNumber { get; set; }
    }
}
