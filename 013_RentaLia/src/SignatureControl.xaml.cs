/*
 * User control that implements ISignatureView over an injected view model. That view model is both
 * the ViewModel property and the binding DataContext, and it is set before InitializeComponent so
 * bindings find it. Dispose passes straight through to the view model.
 */
using System.Windows.Controls;
using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>
    ///     Interaction logic for SignatureControl.xaml
    /// </summary>
    public partial class SignatureControl : UserControl, ISignatureView
    {
        public SignatureControl(ISignatureViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        public ISignatureViewModel ViewModel { get; private set; }

        public void Dispose()
        {
            ViewModel.Dispose();
        }
    }
}
