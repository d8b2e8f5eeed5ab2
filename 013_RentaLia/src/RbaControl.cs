/*
 * Settings panel for an Ingenico RBA pinpad that reads and writes attributes of the
 * Devices/Pinpads/RbaDevice element in the integrator's document parameters. The constructor fills
 * the checkboxes, timeout boxes and serial-port list from that XML. It then records a packed
 * snapshot of the three flags so Save can warn when they changed without being sent to the unit.
 * Send Settings and Test both load the device class from an assembly at runtime, open the chosen
 * port, check the connection and then dispose of the device. The _ignore flag stops the
 * select-device handlers from acting while code, not the user, changes that checkbox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalraVex.Interface;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for RbaControl.xaml
    /// </summary>
    public partial class RbaControl : UserControl, IRbaControl
    {
        private readonly IEasyIntegrator _easyIntegrator;
        private readonly System.Xml.XmlElement _elem;
        private readonly System.Xml.XmlElement _pinpads;
        /// <summary>
        /// Starts true so Checked/Unchecked events raised while the constructor sets cbSelectDevice
        /// do not write back to the XML; it is cleared at the end of the constructor.
        /// </summary>
        private bool _ignore = true;
        /// <summary>
        /// Packed flag value from BoolSettings, taken at load and at each Send Settings; Save
        /// compares the current flags against it.
        /// </summary>
        private int _originalSettings;
        private const string DeviceName = "Ingenico RbaDevice";

        public RbaControl(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();

            var devices = _easyIntegrator.DocParams.DocumentElement.GetElement("Devices");

            _pinpads = devices.GetElement("Pinpads");
            _elem = _pinpads.GetElement("RbaDevice");

            // The device counts as selected only when the SelectedDevice attribute equals
            // DeviceName exactly.
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            
            cbRequestSignature.IsChecked = _elem.GetAttribute("Signature").IsTrue();
            cbShowSignature.IsChecked = _elem.GetAttribute("ShowSignature").IsTrue();
            cbEnableDebit.IsChecked = _elem.GetAttribute("DebitEnabled").IsTrue();

            tbTransactionTimeout.Text = _elem.GetAttribute("Timeout");
            tbSignatureTimeout.Text = _elem.GetAttribute("SignatureTimeout");
            // Taken after the checkboxes are filled from XML, so Save's warning reflects only
            // later changes by the user.
            _originalSettings = BoolSettings();

            foreach (var s in BRITETECSerialPort.GetSerialPorts())
                cbPort.Items.Add(s);

            cbPort.Text = _elem.GetAttribute("Port");

            _ignore = false;
        }

        /// <summary>
        /// Packs the three checkboxes into decimal digits: request signature in the ones, show
        /// signature in the tens and debit in the hundreds. For example, signature and debit
        /// checked with show signature unchecked gives 1 + 0 + 100 = 101. Each cast requires the
        /// checkbox to hold a value rather than the indeterminate null state.
        /// </summary>
        private int BoolSettings()
        {
            var result = (bool)cbRequestSignature.IsChecked ? 1 : 0;
            result += 10 * ((bool)cbShowSignature.IsChecked ? 1 : 0);
            result += 100 * ((bool)cbEnableDebit.IsChecked ? 1 : 0);

            return result;
        }

        private void btnSendSettings_Click(object sender, RoutedEventArgs e)
        {
            if (cbPort.SelectedIndex < 0)
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Please select a port." });
                return;
            }

            IDevice device = null;

            try
            {
                // The snapshot is refreshed before Save runs, so Save finds no difference and does
                // not raise the not-sent alert for settings that are being sent now.
                _originalSettings = BoolSettings();
                btnSendSettings.IsEnabled = false;
                Save();

                device = BritetecHAL.BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, "ZalraVex.RbaDevice.dll", "ZalraVex.RbaDevice.RbaDevice");
                device.SetPort(cbPort.Text);
                device.OpenPort();
                // The debit setting is pushed to the unit only after the connection check
                // succeeds.
                if (device.CheckConnection())
                    device.SetCard(cbEnableDebit.IsChecked.Value);
                else
                    MessageBus.Send(new ShowExceptionMessage { Message = "Conection failed." });

            }
            catch (Exception exception)
            {
                MessageBus.Send(new ShowExceptionMessage { Message = $"{exception.Message}" });
            }
            finally
            {
                if (device != null)
                    device.Offline();
                btnSendSettings.IsEnabled = true;
                // Errors from Dispose are only logged, so they do not replace the result already
                // reported to the user.
                try
                {
                    device?.Dispose();
                }
                catch (Exception exception)
                {
                    _easyIntegrator.Log.log($"Exception in DlgRba.btnSendSettings_Click : {exception.Message}", Verbosity.Info);
                }
            }
        }

        /// <summary>
        /// Shows the not-sent warning when the flags differ from the snapshot, but saves anyway.
        /// Booleans are stored through ToString, and timeouts and port are stored as raw text. It
        /// returns true in every case.
        /// </summary>
        public bool Save()
        {
            if (_originalSettings != BoolSettings())
            {
                MessageBus.Send(new ShowAlertMessage { Message = $"Changes made to settings have not been sent to the Ingenico unit.{Environment.NewLine}To update your Ingenico unit press the 'Send Settings' button." });
            }
            _elem.SetAttribute("Signature", cbRequestSignature.IsChecked.Value.ToString());
            _elem.SetAttribute("ShowSignature", cbShowSignature.IsChecked.Value.ToString());
            _elem.SetAttribute("DebitEnabled", cbEnableDebit.IsChecked.Value.ToString());

            _elem.SetAttribute("Timeout", tbTransactionTimeout.Text);
            _elem.SetAttribute("SignatureTimeout", tbSignatureTimeout.Text);
            _elem.SetAttribute("Port", cbPort.Text);
            return true;
        }

        public void Dispose()
        {
            // The dispatcher belongs to the window hosting this panel, so it is left running.
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            if (cbPort.SelectedIndex < 0)
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Please select a port." });
                return;
            }
            IDevice device = null;

            try
            {
                device = BritetecHAL.BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, "ZalraVex.RbaDevice.dll", "ZalraVex.RbaDevice.RbaDevice");
                device.SetPort(cbPort.Text);
                // Unlike Send Settings, Test saves without refreshing the snapshot, so changed
                // flags still raise the not-sent alert here.
                Save();
                device.OpenPort();

                if (device.CheckConnection())
                {
                    MessageBus.Send(new ShowAlertMessage { Message = "Success" });
                }
                else
                {
                    MessageBus.Send(new ShowExceptionMessage { Message = "Cannot connect to RBADevice" });
                }
            }
            catch (Exception exception)
            {
                MessageBus.Send(new ShowExceptionMessage { Message = $"Connection failed. {exception.Message}" });
            }
            finally
            {
                try
                {
                    device?.Dispose();
                }
                catch (Exception exception)
                {
                    _easyIntegrator.Log.log($"Exception in DlgRba.btnTestIngenico_Click : {exception.Message}", Verbosity.Info);
                }
            }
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
            // When the security check fails, the checkbox is flipped back while _ignore is set, so
            // the revert does not re-enter this method, and the XML stays unchanged.
            if (!SecurityHelper.CheckSecurity(_easyIntegrator))
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
                return;
            }

            _pinpads.SetAttribute("SelectedDevice", value);
            // The DeviceSelected message is sent only after the attribute has been written.
            MessageBus.Send(new DeviceSelected());
        }


        /// <summary>
        /// Re-reads the selection from XML and syncs the checkbox, with _ignore set so the handlers
        /// do not write the value back.
        /// </summary>
        public void UpdateSelectedDeviceState()
        {
            _ignore = true;
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            _ignore = false;
        }
    }
}
