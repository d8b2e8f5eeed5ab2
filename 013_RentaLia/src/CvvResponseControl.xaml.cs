using System.Windows.Controls;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for CvvResponseControl.xaml: the AVS and CVV result codes with their text.
    /// </summary>
    public partial class CvvResponseControl : UserControl
    {
        public CvvResponseControl()
        {
            InitializeComponent();
        }
    }
}
