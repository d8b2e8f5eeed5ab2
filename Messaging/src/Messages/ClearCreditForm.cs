namespace Messaging.Messages
{
    /// <summary>The card-entry form should clear; AllowFocusChange lets it move focus back to the card number.</summary>
    public class ClearCreditForm : ClearForm
    {
        public bool AllowFocusChange { get; set; }
    }
}
