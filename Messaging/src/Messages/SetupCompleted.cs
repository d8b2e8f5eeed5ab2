namespace Messaging.Messages
{
    /// <summary>The Setup command has finished.</summary>
    public class SetupCompleted
    {}
}
