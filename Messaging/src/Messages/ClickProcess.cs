namespace Messaging.Messages
{
    /// <summary>The screen should act as if Process were pressed.</summary>
    public class ClickProcess
    {}
}
