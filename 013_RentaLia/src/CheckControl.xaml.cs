/*
 * Code-behind for a check entry form. It uses the given view model as DataContext, routes each
 * text box's KeyDown through FocusHelper.Window_KeyDown, and rejects input in the routing and
 * account number boxes that IsNumeric does not accept. Dispose detaches the same six handlers the
 * constructor attaches, so the two lists must be kept in step.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ZalraVex.Interface;
using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for CheckControl.xaml
    /// </summary>
    public partial class CheckControl : ICheckEntryView
    {
        public ICheckEntryViewModel ViewModel { get; private set; }

        public CheckControl(ICheckEntryViewModel viewModel)
        {
            ViewModel = viewModel;
            // The view model is set before InitializeComponent, so bindings created while the XAML
            // loads can resolve against it.
            DataContext = viewModel;
            InitializeComponent();

            // The named text box fields exist only after InitializeComponent, so the handlers are
            // attached after it.
            tbAccountNumber.KeyDown += FocusHelper.Window_KeyDown;
            tbCheckNumber.KeyDown += FocusHelper.Window_KeyDown;
            tbDriversLicense.KeyDown += FocusHelper.Window_KeyDown;
            tbName.KeyDown += FocusHelper.Window_KeyDown;
            tbPhone.KeyDown += FocusHelper.Window_KeyDown;
            tbRoutingNumber.KeyDown += FocusHelper.Window_KeyDown;
        }

        private void TbRoutingNumber_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled on the preview event drops the typed text before it reaches the box.
            e.Handled = !e.Text.IsNumeric();
        }

        private void TbAccountNumber_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.IsNumeric();
        }

        /// <summary>
        /// Removes the KeyDown subscriptions so FocusHelper no longer receives key events from
        /// these boxes.
        /// </summary>
        public void Dispose()
        {
            tbAccountNumber.KeyDown -= FocusHelper.Window_KeyDown;
            tbCheckNumber.KeyDown -= FocusHelper.Window_KeyDown;
            tbDriversLicense.KeyDown -= FocusHelper.Window_KeyDown;
            tbName.KeyDown -= FocusHelper.Window_KeyDown;
            tbPhone.KeyDown -= FocusHelper.Window_KeyDown;
            tbRoutingNumber.KeyDown -= FocusHelper.Window_KeyDown;
        }
    }
}
