namespace Messaging.Messages
{
    /// <summary>Open alert dialogs should close.</summary>
    public class CloseAlertWindow
    {}
}
