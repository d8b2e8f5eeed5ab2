namespace Messaging
{
    /// <summary>An error to show the user.</summary>
    public class ErrorMessage
    {
        public string Error { get; set; }
    }
}
