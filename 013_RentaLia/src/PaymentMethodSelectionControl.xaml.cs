using System.Windows.Controls;
using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for PaymentMethodSelectionControl.xaml: the customer's saved cards (or bank
    /// accounts for ACH); the chosen one becomes the transaction's selected payment method.
    /// </summary>
    public partial class PaymentMethodSelectionControl : UserControl, IPaymentMethodSelectionView
    {
        public IPaymentMethodSelectionViewModel ViewModel { get; private set; }

        public PaymentMethodSelectionControl(IPaymentMethodSelectionViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        public void Dispose() => ViewModel.Dispose();
    }
}
