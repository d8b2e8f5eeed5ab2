using System.Windows.Controls;
using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for SaleSummaryControl.xaml: the amount (editable when the model allows
    /// it), the sub-amount and the Level 2 tax, order number and customer code.
    /// </summary>
    public partial class SaleSummaryControl : UserControl, ISaleSummaryView
    {
        public ISaleSummaryViewModel ViewModel { get; private set; }

        public SaleSummaryControl(ISaleSummaryViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        public void Dispose() => ViewModel.Dispose();
    }
}
