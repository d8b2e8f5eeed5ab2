/*
 * Whenever the control becomes visible it gives the credit button focus; becoming hidden does
 * nothing.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for CreditDebitSelectionControl.xaml
    /// </summary>
    public partial class CreditDebitSelectionControl : UserControl
    {
        public CreditDebitSelectionControl()
        {
            InitializeComponent();
            IsVisibleChanged += (sender, args) =>
            {
                if (!(bool) args.NewValue) return;
                // Sets both keyboard focus and logical focus within the button's focus scope.
                Keyboard.Focus(btnCredit);
                btnCredit.Focus();
            };
        }
    }
}
