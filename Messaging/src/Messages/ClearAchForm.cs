namespace Messaging.Messages
{
    /// <summary>The check-entry form should clear.</summary>
    public class ClearAchForm
    {
        public bool AllowFocusChange { get; set; }
    }
}
