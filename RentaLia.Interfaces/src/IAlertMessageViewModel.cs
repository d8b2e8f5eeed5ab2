using System.Windows.Media;

namespace RentaLia.Interfaces
{
    /// <summary>An alert: a message and a second line in its own colour.</summary>
    public interface IAlertMessageViewModel : IBritetecDialogViewModel
    {
        string Message { get; set; }
        string Message2 { get; set; }
        SolidColorBrush Message2Color { get; set; }
    }
}
