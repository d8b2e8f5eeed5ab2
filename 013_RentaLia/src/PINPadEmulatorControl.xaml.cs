/*
 * A WPF settings panel that edits the PIN pad emulator's configuration, kept in the integrator's
 * DocParams XML under Devices/Pinpads/PINPadEmulator. The constructor copies that element's
 * attributes into the checkboxes and text boxes, and Save writes them back. The "select device"
 * checkbox works differently: it writes the parent Pinpads element's SelectedDevice attribute at
 * once, after a security check, and sends a DeviceSelected message. The _ignore flag makes the
 * checkbox handlers skip changes the code makes itself, so those changes never rewrite the XML or
 * repeat the security check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalraVex.Interface;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    public partial class PINPadEmulatorControl : UserControl, IPINPadEmulatorControl
    {
        private readonly IEasyIntegrator _easyIntegrator;
        /// <summary>
        /// _elem holds the emulator's own settings. _pinpads is its parent element, whose
        /// SelectedDevice attribute is compared against DeviceName.
        /// </summary>
        private readonly System.Xml.XmlElement _elem;
        private readonly System.Xml.XmlElement _pinpads;
        private const string REQUESTSIGNATURE = "RequestSignature";
        private const string SWIPED_CARD = "SwipedCard";
        private const string SWIPED_GIFT = "SwipedGift";
        private const string PIN_BLOCK = "PinBlock";
        private const string PIN_KSN = "PinKSN";
        private const string SIGNATURE = "Signature";
        private const string SHOWSIGNATURE = "ShowSignature";
        private const string DeviceName = "PinPadEmulator";
        
        /// <summary>Indica se o CheckBox "Selecionar pinpad" está sendo ignorado ou não.</summary>
        private bool _ignore = true;
        
        /// <summary>Construtor</summary>
        public PINPadEmulatorControl(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();
            var devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            _pinpads = StaticMethods.GetElement(devices, "Pinpads");
            _elem = StaticMethods.GetElement(_pinpads, "PINPadEmulator");
            // The box is checked only when SelectedDevice equals "PinPadEmulator" exactly, with
            // case counting. XmlElement.GetAttribute returns an empty string for a missing
            // attribute, so an absent selection leaves the box unchecked.
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            cbRequestSignature.IsChecked = StaticMethods.GetBoolField(_elem, REQUESTSIGNATURE, true);
            cbShowSignature.IsChecked = StaticMethods.GetBoolField(_elem, SHOWSIGNATURE, true);
            
            tbCreditCardSwipe.Text = StaticMethods.GetField(_elem, SWIPED_CARD);
            tbGiftCardSwipe.Text = StaticMethods.GetField(_elem, SWIPED_GIFT);
            tbEncryptionPinBlock.Text = StaticMethods.GetField(_elem, PIN_BLOCK);
            tbKeySerialNumber.Text = StaticMethods.GetField(_elem, PIN_KSN);
            tbSignatureData.Text = StaticMethods.GetField(_elem, SIGNATURE);
            // Cleared only after every control is filled, so events raised by the assignments
            // above are ignored.
            _ignore = false;
        }

        /// <summary>Salva os dados na tela</summary>
        /// <returns>Always true; nothing is validated.</returns>
        public bool Save()
        {
            // IsChecked is a bool?, so the stored text is "True" or "False".
            StaticMethods.SetAttribute(_elem, REQUESTSIGNATURE, cbRequestSignature.IsChecked.ToString());
            StaticMethods.SetAttribute(_elem, SHOWSIGNATURE, cbShowSignature.IsChecked.ToString());

            StaticMethods.SetAttribute(_elem, SWIPED_CARD, tbCreditCardSwipe.Text);
            StaticMethods.SetAttribute(_elem, SWIPED_GIFT, tbGiftCardSwipe.Text);
            StaticMethods.SetAttribute(_elem, PIN_BLOCK, tbEncryptionPinBlock.Text, true);
            StaticMethods.SetAttribute(_elem, PIN_KSN, tbKeySerialNumber.Text, true);
            StaticMethods.SetAttribute(_elem, SIGNATURE, tbSignatureData.Text, true);
            return true;
        }

        // The dispatcher belongs to the window hosting this panel, so it is left running.
        /// <summary>Libera os recursos da tela.</summary>
        public void Dispose() { }

        #region Eventos controles
        /// <summary>
        /// Copies the RequestSignature state into ShowSignature whenever this handler fires.
        /// </summary>
        private void cbRequestSignature_Checked(object sender, RoutedEventArgs e) => cbShowSignature.IsChecked = cbRequestSignature.IsChecked;

        private void tbEncryptionPinBlock_KeyUp(object sender, KeyEventArgs e)
        {
            // Assigning Text moves the caret, so its position is saved first and restored
            // afterwards. For example, "ab" with the caret at 2 becomes "AB" with the caret still
            // at 2.
            var caret = tbEncryptionPinBlock.CaretIndex;
            tbEncryptionPinBlock.Text = tbEncryptionPinBlock.Text.ToUpper();
            tbEncryptionPinBlock.CaretIndex = caret;
        }

        private void cbSelectDevice_Checked(object sender, RoutedEventArgs e)
        {
            if (_ignore) return;
            UpdateSelectedDevice(DeviceName);
        }

        private void cbSelectDevice_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_ignore) return;
            UpdateSelectedDevice(string.Empty);
        }

        private void UpdateSelectedDevice(string value)
        {
            // If the check fails, the checkbox is flipped back to its previous state and the XML
            // is left unchanged. _ignore is set during the revert so the resulting event does not
            // re-enter this method.
            if (!SecurityHelper.CheckSecurity(_easyIntegrator))
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
            }
            else
            {
                // Unchecking stores an empty string rather than removing the attribute.
                _pinpads.SetAttribute("SelectedDevice", value);
                MessageBus.Send(new DeviceSelected());
            }
        }

        /// <summary>Atualiza o estado do CB Selecionar Pinpad na tela para ficar igual ao esperado no objeto XML.</summary>
        public void UpdateSelectedDeviceState()
        {
            // Brings the checkbox back in line with the XML. _ignore keeps the resulting Checked
            // or Unchecked event from writing back or asking for security again.
            _ignore = true;
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            _ignore = false;
        }
        #endregion
    }
}
