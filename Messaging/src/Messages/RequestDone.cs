namespace Messaging.Messages
{
    /// <summary>A POS request has been answered.</summary>
    public class RequestDone
    {}
}
