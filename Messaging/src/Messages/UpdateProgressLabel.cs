namespace Messaging.Messages
{
    /// <summary>The status text of the open transaction screen.</summary>
    public class UpdateProgressLabel
    {
        public string Text { get; set; }
        public bool IsWaitingMessage { get; set; }
    }
}
