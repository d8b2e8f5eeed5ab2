namespace Messaging
{
    /// <summary>A notice to show the user.</summary>
    public class ShowMessage
    {
        public string Message { get; set; }
    }
}
