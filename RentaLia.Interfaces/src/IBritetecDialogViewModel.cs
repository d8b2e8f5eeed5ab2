using System;
using System.Windows.Input;

namespace RentaLia.Interfaces
{
    /// <summary>The view model of a dialog shown in the EI server's dialog window.</summary>
    public interface IBritetecDialogViewModel : IDisposable
    {
        event ActivateWindow ActivateWindow;
        event CloseScreen CloseScreen;
        ICommand ProgressButtonCommand { get; }
        ICommand ActionButtonCommand { get; }
    }
}
