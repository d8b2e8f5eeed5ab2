namespace Messaging.Messages
{
    /// <summary>The customer finished signing on the pad.</summary>
    public class SignatureDone
    {
    }
}
