namespace Messaging.Messages
{
    /// <summary>The Processing dialog should close.</summary>
    public class CloseProgressWindow
    {}
}
