using System;

namespace RentaLia.Interfaces
{
    /// <summary>The EI server's dialog window; the view model chosen decides what it shows.</summary>
    public interface IBritetecDialog : IDisposable
    {
        TViewModel SetViewModel<TViewModel>() where TViewModel : class, IBritetecDialogViewModel;
        bool? ShowDialog();
        event DialogLoaded DialogLoaded;
    }
}
