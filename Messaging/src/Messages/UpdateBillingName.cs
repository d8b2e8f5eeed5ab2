namespace Messaging.Messages
{
    /// <summary>The card holder's name is known.</summary>
    public class UpdateBillingName
    {
        public string BillingName { get; set; }
    }
}
