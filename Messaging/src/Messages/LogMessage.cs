namespace Messaging.Messages
{
    /// <summary>A line for the EI server's log (written by the hub's Log).</summary>
    public class LogMessage
    {
        public string Text { get; set; }
    }
}
