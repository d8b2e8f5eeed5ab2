namespace Messaging
{
    /// <summary>A short notice for the tray balloon.</summary>
    public class BalloonMessage
    {
        public string Message { get; set; }
    }
}
