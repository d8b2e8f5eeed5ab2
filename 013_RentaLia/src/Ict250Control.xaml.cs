/*
 * Edits this pad's settings in the setup document held by the hub: the constructor copies
 * Devices/Pinpads/Ict250 into the controls, and Save writes the port and signature options back.
 * The select box works apart from Save: it writes the Pinpads SelectedDevice attribute as soon as
 * it changes, after a security check. SelectedDevice holds a single name, so selecting this pad
 * replaces whichever pad was selected before. The _ignore flag marks check box changes made from
 * code so the box's handlers skip them.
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
    /// Settings panel of the Ingenico iCT250 on a COM port: Devices/Pinpads/Ict250 (Port,
    /// RequestSignature, ShowSignature) and the "Select PIN pad" box. No driver for this pad is in
    /// the suite, so nothing resolves this panel yet.
    /// </summary>
    public partial class Ict250Control : UserControl, IIct250Control
    {
        private const string DeviceName = "Ingenico iCT250";
        private const string PORT = "Port";
        private const string REQUESTSIGNATURE = "RequestSignature";
        private const string SHOWSIGNATURE = "ShowSignature";

        private readonly IEasyIntegrator _easyIntegrator;
        private readonly XmlElement _pinpads;
        private readonly XmlElement _elem;
        /// <summary>
        /// Starts true so the check box assignments in the constructor neither run the security
        /// check nor send DeviceSelected; the constructor clears it as its last step.
        /// </summary>
        private bool _ignore = true;

        public Ict250Control(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();

            var devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            _pinpads = StaticMethods.GetElement(devices, "Pinpads");
            _elem = StaticMethods.GetElement(_pinpads, "Ict250");

            foreach (var port in System.IO.Ports.SerialPort.GetPortNames())
                cbPort.Items.Add(port);
            cbPort.Text = _elem.GetAttribute(PORT);
            // GetAttribute returns an empty string for a missing attribute, so with no
            // SelectedDevice the box starts unchecked instead of throwing.
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            cbRequestSignature.IsChecked = StaticMethods.GetBoolField(_elem, REQUESTSIGNATURE, true);
            cbShowSignature.IsChecked = StaticMethods.GetBoolField(_elem, SHOWSIGNATURE, true);
            _ignore = false;
        }

        /// <summary>Writes the settings back; a port is required.</summary>
        public bool Save()
        {
            // Checked before any attribute is written, so a blank or all-space port leaves the
            // element untouched and Save returns false; a port typed as " COM3 " is stored as
            // "COM3".
            if (string.IsNullOrWhiteSpace(cbPort.Text))
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Please select a port." });
                return false;
            }
            _elem.SetAttribute(PORT, cbPort.Text.Trim());
            // bool.ToString writes "True" or "False".
            _elem.SetAttribute(REQUESTSIGNATURE, cbRequestSignature.IsChecked.Value.ToString());
            _elem.SetAttribute(SHOWSIGNATURE, cbShowSignature.IsChecked.Value.ToString());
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
            if (!SecurityHelper.CheckSecurity(_easyIntegrator))
            {
                // The box is flipped back with _ignore set, so the reverting Checked or Unchecked
                // event returns early instead of asking for security again and looping.
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
                return;
            }
            _pinpads.SetAttribute("SelectedDevice", value);
            MessageBus.Send(new DeviceSelected());
        }

        public void UpdateSelectedDeviceState()
        {
            // Re-reads the shared attribute, which may have been changed elsewhere; _ignore keeps
            // this refresh from writing the attribute again or sending another DeviceSelected.
            _ignore = true;
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
            _ignore = false;
        }
    }
}
