/*
 * Edits and tests the settings of a VeriFone PINpad, which are kept as attributes of a VeriFone
 * element under Devices and Pinpads in the integrator's parameter document. The constructor fills
 * the form from those attributes. Save writes the form values back. The selection checkbox
 * handlers write the SelectedDevice attribute on the Pinpads element and announce the change on
 * the message bus. The _ignore flag is shared by the constructor, those handlers and
 * UpdateSelectedDeviceState, so that changes made to the checkbox in code are not treated as user
 * choices. The test button loads the device driver from a separate assembly and reports its
 * outcome through the message bus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ZalraVex.Interface;
using BritetecHAL;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    public partial class VerifoneControl : UserControl, IVerifoneControl, IDeviceControl, IDisposable
    {
        readonly IEasyIntegrator _easyIntegrator;
        /// <summary>
        /// _elem holds this device's own attributes, while _pinpads holds the SelectedDevice
        /// attribute that UpdateSelectedDevice writes and UpdateSelectedDeviceState reads.
        /// </summary>
        readonly XmlElement _elem;
        readonly XmlElement _pinpads;

        const string DeviceName = "VeriFone PINpad 1000SE";
        /// <summary>
        /// Starts true so that checkbox events raised while the constructor fills the form return
        /// early. It is cleared on the constructor's last line.
        /// </summary>
        bool _ignore = true;

        public VerifoneControl(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;

            InitializeComponent();

            XmlElement devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            _pinpads = StaticMethods.GetElement(devices, "Pinpads");
            _elem = StaticMethods.GetElement(_pinpads, "VeriFone");
            string selectedDevice = _pinpads.GetAttribute("SelectedDevice");
            // The stored name or the plain word turns the box on, in any letter case: "VeriFone"
            // or "VERIFONE" both lower to "verifone" and check it. XmlElement.GetAttribute returns
            // an empty string for a missing attribute, so ToLower is not called on null.
            cbSelectDevice.IsChecked = selectedDevice.Equals(DeviceName) || selectedDevice.ToLower().Equals("verifone");

            foreach (string s in StaticMethods.FindPorts())
                cbPort.Items.Add(s);

            string port = _elem.GetAttribute("Port");
            cbPort.Text = port;

            // Each timeout falls back to its default text when the attribute is missing or blank.
            // For example, PinEntrySeconds="  " shows "40".
            tbDebitPromptTimeout.Text = GetAttribute("DebitPromptSeconds", "20");
            tbPinEntryTimeout.Text = GetAttribute("PinEntrySeconds", "40");
            tbClosePortTimeout.Text = GetAttribute("msBeforeClosePort", "100");
            tbAfterClosePortTimeout.Text = GetAttribute("msAfterClosePort", "100");

            // Both boxes default to checked, and the stored attributes below override them only
            // when they are present and not blank.
            cbBeepOnDebit.IsChecked = true;
            cbDeviceConnectivityTest.IsChecked = true;

            string pinPadBeep = _elem.GetAttribute("PinPadBeep");
            if (!string.IsNullOrWhiteSpace(pinPadBeep))
                cbBeepOnDebit.IsChecked = StaticMethods.IsTrue(pinPadBeep);

            string connectivityTest = _elem.GetAttribute("ConnectivityTest");
            if (!string.IsNullOrWhiteSpace(connectivityTest))
                cbDeviceConnectivityTest.IsChecked = StaticMethods.IsTrue(connectivityTest);

            _ignore = false;
        }

        /// <summary>
        /// Returns the attribute's text as stored, or defaultValue when XmlElement.GetAttribute
        /// yields an empty or whitespace-only string.
        /// </summary>
        private string GetAttribute(string attr, string defaultValue)
        {
            string s = _elem.GetAttribute(attr);
            return string.IsNullOrWhiteSpace(s) ? defaultValue : s;
        }

        void btnTest_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(cbPort.Text))
            {
                MessageBus.Send(new ShowAlertMessage() { Message = "Please select a port." });
                return;
            }

            // Kept null until loading succeeds, so the finally block skips Offline when
            // LoadAssembly throws.
            IDevice device = null;
            try
            {
                device = BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, "ZalraVex.VeriFone1000SE.dll",
                    "ZalraVex.VeriFone1000SE.VeriFone");
                device.SetPort(cbPort.Text);
                // The bool returned from writing text to the pad is used as the connectivity
                // result.
                var connected = device.DisplayText("HELLO");
                if (connected)
                    MessageBus.Send(new ShowAlertMessage() { Message = "Success" });
                else
                    MessageBus.Send(new ShowExceptionMessage() { Message = "Cannot connect to VeriFone" });
            }
            catch (Exception ex)
            {
                MessageBus.Send(new ShowException() { Exception = ex });
            }
            finally
            {
                // A separate try, so a failure while taking the device offline is reported as its
                // own message and does not escape the click handler.
                try
                {
                    device?.Offline();
                }
                catch (Exception ex)
                {
                    MessageBus.Send(new ShowException() { Exception = ex });
                }
            }
        }

        /// <summary>
        /// Text boxes are stored exactly as typed. The nullable IsChecked values become "True" or
        /// "False", or an empty string when the box holds no value. The method returns true in
        /// every case.
        /// </summary>
        public bool Save()
        {
            _elem.SetAttribute("Port", cbPort.Text);

            _elem.SetAttribute("DebitPromptSeconds", tbDebitPromptTimeout.Text);
            _elem.SetAttribute("PinEntrySeconds", tbPinEntryTimeout.Text);
            _elem.SetAttribute("msBeforeClosePort", tbClosePortTimeout.Text);
            _elem.SetAttribute("msAfterClosePort", tbAfterClosePortTimeout.Text);

            _elem.SetAttribute("PinPadBeep", cbBeepOnDebit.IsChecked.ToString());
            _elem.SetAttribute("ConnectivityTest", cbDeviceConnectivityTest.IsChecked.ToString());

            return true;
        }

        /// <summary>
        /// The dispatcher belongs to the window hosting this panel, so it is left running.
        /// </summary>
        public void Dispose() { }

        private void cbSelectDevice_Checked(object sender, RoutedEventArgs e)
        {
            // Skips changes made in code: during construction, during a security revert, or during
            // UpdateSelectedDeviceState.
            if (_ignore)
                return;

            UpdateSelectedDevice(DeviceName);
        }

        private void cbSelectDevice_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_ignore)
                return;

            // Unchecking clears the selection to an empty string rather than removing the
            // attribute.
            UpdateSelectedDevice(string.Empty);
        }

        private void UpdateSelectedDevice(string value)
        {
            // When the security check fails, the checkbox is flipped back to its previous state.
            // _ignore is raised around the flip so that the resulting Checked or Unchecked event
            // does not call this method again.
            if (!SecurityHelper.CheckSecurity(_easyIntegrator))
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
            }
            else
            {
                // The attribute is written only after the security check passes, and
                // DeviceSelected is sent after the write, so listeners see the new value.
                _pinpads.SetAttribute("SelectedDevice", value);
                MessageBus.Send(new DeviceSelected());
            }
        }

        public void UpdateSelectedDeviceState()
        {
            _ignore = true;
            // Only an exact match with DeviceName checks the box here, unlike the constructor,
            // which also accepts "verifone" in any case.
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            _ignore = false;
        }
    }
}
