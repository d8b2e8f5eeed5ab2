namespace Messaging.Messages
{
    /// <summary>Manual card entry should be disabled.</summary>
    public class DisableManualInput
    {}
}
