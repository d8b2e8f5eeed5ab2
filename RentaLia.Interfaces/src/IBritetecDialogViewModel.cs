using System.Windows.Input;

namespace RentaLia.Interfaces
{
    /// <summary>The view model of a dialog (BritetecDialog): title, icon, content and up to three buttons.</summary>
    public interface IBritetecDialogViewModel : IWindowedViewModel
    {
        bool? DialogResult { get; }
        string Icon { get; }
        string Title { get; }
        bool IsWarning { get; }
        object ContentControl { get; }
        IView ContextControl { get; }
        string VersionInfo { get; }
        string ProgressButtonLabel { get; }
        ICommand ProgressButtonCommand { get; }
        string ActionButtonLabel { get; }
        ICommand ActionButtonCommand { get; }
        string RegressButtonLabel { get; }
        ICommand RegressButtonCommand { get; }
        string DialogOptionInfo { get; }
    }
}
