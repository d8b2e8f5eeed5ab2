namespace Messaging.Messages
{
    /// <summary>The device started capturing a signature.</summary>
    public class SignatureStarted
    {}
}
