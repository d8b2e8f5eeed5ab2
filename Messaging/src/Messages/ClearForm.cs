namespace Messaging.Messages
{
    /// <summary>Entry forms should clear what was typed.</summary>
    public class ClearForm
    {}
}
