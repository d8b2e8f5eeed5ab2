namespace Messaging.Messages
{
    /// <summary>The signature was skipped.</summary>
    public class SignatureSkipped
    {
    }
}
