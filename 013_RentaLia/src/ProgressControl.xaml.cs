using System.Windows.Controls;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for ProgressControl.xaml: the "Processing" dialog's content, an
    /// indeterminate bar that runs while the view model's Animate is true.
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            InitializeComponent();
        }
    }
}
