namespace Messaging.Messages
{
    /// <summary>New caption of the Cancel button.</summary>
    public class UpdateCancelText
    {
        public string CancelText { get; set; }
    }
}
