namespace Messaging.Messages
{
    /// <summary>A transaction screen has closed.</summary>
    public class BritetecWindowClosed
    {}
}
