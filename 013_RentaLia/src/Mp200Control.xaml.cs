/*
 * Edits this terminal's settings, held as attributes of Devices/Pinpads/MP200 in the hub's setup
 * document. The constructor copies each attribute into a text or check box. Save validates the
 * timeout, then writes every field back. The select box writes the shared Pinpads SelectedDevice
 * attribute at once, behind a security check, and announces the change with DeviceSelected.
 * UpdateSelectedDeviceState re-syncs the box from that attribute without setting off its handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ZalraVex.Interface;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    /// <summary>
    /// Settings panel of the MP200 cloud terminal: the attributes of Devices/Pinpads/MP200 that the
    /// MP200 driver reads in LoadSettings, and the "Select PIN pad" box.
    /// </summary>
    public partial class Mp200Control : UserControl, IMp200Control
    {
        private const string DeviceName = "MP200";
        private const string TERMINAL_NAME = "TerminalName";
        private const string DEVICE_KEY = "DeviceKey";
        private const string TRANSACTION_TIMEOUT = "TransactionTimeout";
        private const string EMV = "Emv";
        private const string DEBIT_MSR = "DebitMsr";
        private const string CONTACTLESS = "Contactless";
        private const string TIP_ADJUST_AFTER_AUTH = "TipAdjustAfterAuth";
        private const string STANDALONE = "Standalone";
        private const string SHARE_DEVICE = "ShareDevice";
        private const string ALLOW_MANUAL_ENTRY = "AllowManualEntry";

        private readonly IEasyIntegrator _easyIntegrator;
        private readonly XmlElement _pinpads;
        private readonly XmlElement _elem;

        /// <summary>True while the check box is set from code, so no security check runs.</summary>
        private bool _ignore = true;

        public Mp200Control(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();

            var devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            _pinpads = StaticMethods.GetElement(devices, "Pinpads");
            _elem = StaticMethods.GetElement(_pinpads, "MP200");

            // A missing SelectedDevice reads as an empty string, which matches no device name, so
            // the box starts unchecked.
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            tbTerminalName.Text = StaticMethods.GetField(_elem, TERMINAL_NAME);
            tbDeviceKey.Text = StaticMethods.GetField(_elem, DEVICE_KEY);
            // With no stored timeout the box shows "0".
            tbTransactionTimeout.Text = StaticMethods.GetIntField(_elem, TRANSACTION_TIMEOUT, 0).ToString();
            cbEmv.IsChecked = StaticMethods.GetBoolField(_elem, EMV);
            cbDebitMsr.IsChecked = StaticMethods.GetBoolField(_elem, DEBIT_MSR);
            cbContactless.IsChecked = StaticMethods.GetBoolField(_elem, CONTACTLESS);
            cbTipAdjustAfterAuth.IsChecked = StaticMethods.GetBoolField(_elem, TIP_ADJUST_AFTER_AUTH);
            cbStandalone.IsChecked = StaticMethods.GetBoolField(_elem, STANDALONE);
            cbShareDevice.IsChecked = StaticMethods.GetBoolField(_elem, SHARE_DEVICE);
            // The driver allows manual entry unless the setting turns it off.
            cbAllowManualEntry.IsChecked = StaticMethods.GetBoolField(_elem, ALLOW_MANUAL_ENTRY, true);
            _ignore = false;
        }

        /// <summary>
        /// Writes the settings back; the timeout must be a whole number of seconds, 0 or more.
        /// </summary>
        public bool Save()
        {
            // Validation runs before any write, so a rejected value changes nothing: " 45 "
            // passes, while "-5", "1.5" or an empty box show the alert and make Save return false.
            if (!int.TryParse(tbTransactionTimeout.Text.Trim(), out var timeout) || timeout < 0)
            {
                MessageBus.Send(new ShowAlertMessage { Message = "The transaction timeout must be a whole number of seconds." });
                return false;
            }

            // Text fields are stored trimmed. The timeout is stored from the parsed number, not
            // the raw text, so "007" is written as "7".
            _elem.SetAttribute(TERMINAL_NAME, tbTerminalName.Text.Trim());
            _elem.SetAttribute(DEVICE_KEY, tbDeviceKey.Text.Trim());
            _elem.SetAttribute(TRANSACTION_TIMEOUT, timeout.ToString());
            _elem.SetAttribute(EMV, cbEmv.IsChecked.Value.ToString());
            _elem.SetAttribute(DEBIT_MSR, cbDebitMsr.IsChecked.Value.ToString());
            _elem.SetAttribute(CONTACTLESS, cbContactless.IsChecked.Value.ToString());
            _elem.SetAttribute(TIP_ADJUST_AFTER_AUTH, cbTipAdjustAfterAuth.IsChecked.Value.ToString());
            _elem.SetAttribute(STANDALONE, cbStandalone.IsChecked.Value.ToString());
            _elem.SetAttribute(SHARE_DEVICE, cbShareDevice.IsChecked.Value.ToString());
            _elem.SetAttribute(ALLOW_MANUAL_ENTRY, cbAllowManualEntry.IsChecked.Value.ToString());
            return true;
        }

        // The dispatcher belongs to the window hosting this panel, so it is left running.
        public void Dispose() { }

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
            // When the security check fails, the box is put back to its previous state. _ignore is
            // raised around that change so the reverting event does not come back here.
            if (!SecurityHelper.CheckSecurity(_easyIntegrator))
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
                return;
            }
            // SelectedDevice is one name shared by all pads, so checking here replaces any other
            // pad's selection and unchecking leaves no pad selected.
            _pinpads.SetAttribute("SelectedDevice", value);
            MessageBus.Send(new DeviceSelected());
        }

        public void UpdateSelectedDeviceState()
        {
            // The refresh is made with _ignore set, so it neither writes the attribute nor sends
            // DeviceSelected.
            _ignore = true;
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            _ignore = false;
        }
    }
}
