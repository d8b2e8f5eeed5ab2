namespace Messaging.Messages
{
    /// <summary>The next signature request should be skipped.</summary>
    public class IgnoreSignatureOnce
    {}
}
