namespace Messaging.Messages
{
    /// <summary>The screen should move keyboard focus to the next field.</summary>
    public class MoveToNextFocus
    {}
}
