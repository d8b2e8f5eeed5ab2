using System.Windows.Controls;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for VirtualKeyboardHeader.xaml: the toggle that shows or hides the on-screen
    /// keyboard, visible when the configuration allows the keyboard. It binds to the screen's view
    /// model (AllowVirtualKeyboard, VirtualKeyboardToggled).
    /// </summary>
    public partial class VirtualKeyboardHeader : UserControl
    {
        public VirtualKeyboardHeader()
        {
            InitializeComponent();
        }
    }
}
