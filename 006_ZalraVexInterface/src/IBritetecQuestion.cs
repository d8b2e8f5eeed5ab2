using System.Windows.Forms;

namespace ZalraVex.Interface
{
    /// <summary>The Yes/No question window; ShowDialog gives true for Yes.</summary>
    public interface IBritetecQuestion
    {
        void SetParams(string message, string title, MessageBoxIcon icon, bool noAsDefaultButton);
        bool? ShowDialog();
        bool? DialogResult { get; }
    }
}
