namespace Messaging.Messages
{
    /// <summary>Stops waiting for a signature on the PAX MT30 terminal.</summary>
    public class AbortMt30Signature
    {
    }
}
