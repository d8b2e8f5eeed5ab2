namespace Messaging.Messages
{
    /// <summary>An error text to show in the error dialog.</summary>
    public class ShowExceptionMessage
    {
        public string Message { get; set; }
    }
}
