using System.Windows.Threading;

namespace RentaLia.Interfaces
{
    /// <summary>The EI server's transaction screen; its view model is chosen by the TransType.</summary>
    public interface IBritetecScreen
    {
        bool? ShowDialog();
        bool? DialogResult { get; }
        void Close();
        bool Activate();
        Dispatcher Dispatcher { get; }
        double Top { get; }
        double Left { get; }
    }
}
