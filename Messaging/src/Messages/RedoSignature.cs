namespace Messaging.Messages
{
    /// <summary>The signature should be captured again.</summary>
    public class RedoSignature
    {}
}
