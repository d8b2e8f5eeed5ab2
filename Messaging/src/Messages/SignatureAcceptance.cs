namespace Messaging.Messages
{
    /// <summary>The user accepted or rejected the captured signature.</summary>
    public class SignatureAcceptance
    {
        public bool Accepted { get; set; }
    }
}
