using System.Windows.Controls;
using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for SavedPaymentMethodsGrid.xaml: the customer's saved cards or bank
    /// accounts; the selected row is the default method, and each row can be renamed, given a new
    /// expiry, AVS-tested or deleted.
    /// </summary>
    public partial class SavedPaymentMethodsGrid : UserControl, IPaymentMethodsGridView
    {
        public ISavedPaymentMethodsGridViewModel ViewModel { get; private set; }

        public SavedPaymentMethodsGrid(ISavedPaymentMethodsGridViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        public void Dispose() => ViewModel.Dispose();
    }
}
