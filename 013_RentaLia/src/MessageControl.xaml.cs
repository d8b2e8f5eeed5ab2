using System.Windows.Controls;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for MessageControl.xaml
    /// </summary>
    public partial class MessageControl : UserControl
    {
        public MessageControl()
        {
            // Builds the controls declared in MessageControl.xaml; there is no other setup.
            InitializeComponent();
        }
    }


}
