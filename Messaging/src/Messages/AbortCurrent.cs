namespace Messaging.Messages
{
    /// <summary>The device should abort the current request without a result.</summary>
    public class AbortCurrent
    {}
}
