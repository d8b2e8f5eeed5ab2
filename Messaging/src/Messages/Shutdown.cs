namespace Messaging.Messages
{
    /// <summary>The EI server is shutting down; windows close and transactions cancel.</summary>
    public class Shutdown
    {}
}
