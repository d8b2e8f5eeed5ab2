/*
 * A WPF control for entering card details, bound to the view model it is given. The constructor
 * attaches one shared focus handler to the KeyDown event of each text box, and Dispose detaches it
 * again. The voice authorization code box filters its input: typed characters other than letters
 * and digits are refused, and copy, cut and paste are blocked.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalraVex.Interface;
using RentaLia.Interfaces;

namespace RentaLia
{
    public partial class CardEntryControl : UserControl, ICardEntryView, IGiftCardEntryView, ISmartDeviceManualEntryView
    {
        public ICardEntryViewModel ViewModel { get; set; }
        /// <summary>
        /// Matches one character outside ASCII letters and digits, so IsMatch is true when the text
        /// holds any such character: "A1" gives false and "A-" gives true.
        /// </summary>
        private readonly Regex _noSpecialCharacters = new Regex("[^a-zA-Z0-9]");

        public CardEntryControl(ICardEntryViewModel cardEntryViewModel)
        {
            ViewModel = cardEntryViewModel;
            // This is set before InitializeComponent, so the bindings the markup creates find the
            // view model as soon as they load.
            DataContext = cardEntryViewModel;
            InitializeComponent();
            tbLastFour.KeyDown += FocusHelper.Window_KeyDown;
            tbExpDate.KeyDown += FocusHelper.Window_KeyDown;
            tbCvv.KeyDown += FocusHelper.Window_KeyDown;
            tbBillingName.KeyDown += FocusHelper.Window_KeyDown;
            tbAddress.KeyDown += FocusHelper.Window_KeyDown;
            tbZipCode.KeyDown += FocusHelper.Window_KeyDown;
            tbCustomerCode.KeyDown += FocusHelper.Window_KeyDown;
            tbOrderNumber.KeyDown += FocusHelper.Window_KeyDown;
            tbTax.KeyDown += FocusHelper.Window_KeyDown;
            tbVoiceAuthCode.KeyDown += FocusHelper.Window_KeyDown;
            tbCardNickname.KeyDown += FocusHelper.Window_KeyDown;
        }

        private void TbVoiceAuthCode_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled cancels the input, so a typed "#" never reaches the box. Empty text
            // does not match and passes.
            e.Handled = _noSpecialCharacters.IsMatch(e.Text);
        }

        private void TbVoiceAuthCode_OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasted text would not pass through the character filter above, so the clipboard
            // commands are stopped here. Copying the code out of the box is blocked as well.
            if (e.Command == ApplicationCommands.Copy ||
                           e.Command == ApplicationCommands.Cut ||
                           e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        public void Dispose()
        {
            // A static method group is equal to the one added, so -= removes that subscription.
            tbCardNumber.KeyDown -= FocusHelper.Window_KeyDown;
            tbExpDate.KeyDown -= FocusHelper.Window_KeyDown;
            tbCvv.KeyDown -= FocusHelper.Window_KeyDown;
            tbBillingName.KeyDown -= FocusHelper.Window_KeyDown;
            tbAddress.KeyDown -= FocusHelper.Window_KeyDown;
            tbZipCode.KeyDown -= FocusHelper.Window_KeyDown;
            tbCustomerCode.KeyDown -= FocusHelper.Window_KeyDown;
            tbOrderNumber.KeyDown -= FocusHelper.Window_KeyDown;
            tbTax.KeyDown -= FocusHelper.Window_KeyDown;
            tbVoiceAuthCode.KeyDown -= FocusHelper.Window_KeyDown;
            tbCardNickname.KeyDown -= FocusHelper.Window_KeyDown;
        }

        private void TbCardNumber_OnGotFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
