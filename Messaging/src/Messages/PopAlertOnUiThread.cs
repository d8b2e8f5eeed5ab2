namespace Messaging.Messages
{
    /// <summary>Shows an alert from the UI thread.</summary>
    public class PopAlertOnUiThread
    {
        public string Message { get; set; }
    }
}
