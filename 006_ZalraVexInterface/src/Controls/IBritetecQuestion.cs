using System.Windows.Forms;

namespace ZalraVex.Interface
{
    /// <summary>
    /// A Yes/No question window. ShowDialog returns true for Yes; noAsDefaultButton makes No the
    /// default button.
    /// </summary>
    public interface IBritetecQuestion
    {
        void SetParams(string message, string title, MessageBoxIcon icon, bool noAsDefaultButton);
        bool? ShowDialog();
        bool? DialogResult { get; }
    }
}
