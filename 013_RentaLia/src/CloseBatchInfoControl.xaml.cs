/*
 * Code-behind that only loads the control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace RentaLia
{
    public partial class CloseBatchInfoControl : UserControl
    {
        public CloseBatchInfoControl()
        {
            InitializeComponent();
        }
    }
}
