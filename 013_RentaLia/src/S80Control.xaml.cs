/*
 * A WPF settings panel for a PAX S80 pinpad. The constructor copies the S80 element, found under
 * Devices/Pinpads in the integrator's parameter document, into the controls. Save checks the
 * fields needed by the chosen link type, writes them back to that same element and reloads the
 * device driver. The select-device checkbox writes SelectedDevice on the Pinpads element and
 * broadcasts DeviceSelected. The _ignore flag keeps the checkbox handlers from acting on
 * programmatic changes. Device actions run off the UI thread and re-enable the start button
 * through the Dispatcher.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;
using SimpleInjector.Lifestyles;

namespace RentaLia
{
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    public partial class S80Control : IS80Control
    {
        /// <summary>
        /// Supplies the parameter document, the config fields and the live device in TheDevice,
        /// which SetDevice replaces.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;
        /// <summary>
        /// Holds the SelectedDevice attribute, which is compared against DeviceName to decide
        /// whether this pinpad is active.
        /// </summary>
        private readonly XmlElement _pinpads;
        /// <summary>
        /// Starts true so the Checked event raised while the constructor sets cbSelectDevice does
        /// not reach UpdateSelectedDevice. It is cleared at the end of the constructor and set
        /// again around each later programmatic change of the checkbox.
        /// </summary>
        private bool _ignore = true;
        private const string DeviceName = @"PAX S80";
        private const string Ip = @"IP";
        private const string TcpPort = @"TCPPort";
        private const string TCP = @"TCP";
        private const string COM = @"COM";
        private const string ComType = @"CommType";
        /// <summary>
        /// Used in tbIpPort when the stored TCPPort attribute is blank.
        /// </summary>
        private const string DefaultTcpPort = @"10009";
        private const string TransArmor = @"UseTransArmor";
        private const string ManualEntryAllowed = @"AllowManualEntry";
        private const string DefaultToManual = @"DefaultToManual";
        /// <summary>
        /// The S80 element: the constructor reads it and Save writes to it, so edits go straight
        /// into the shared parameter document.
        /// </summary>
        private readonly XmlElement _elem;

        /// <summary>
        ///     커스텀 생성자
        /// </summary>
        public S80Control(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();
            // The port list is filled before cbPort.Text is assigned from the stored attribute.
            foreach (var port in StaticMethods.FindPorts()) cbPort.Items.Add(port);
            var elemDevices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, @"Devices");
            _pinpads = StaticMethods.GetElement(elemDevices, @"Pinpads");
            // Equals is an exact, case-sensitive match, so only the value "PAX S80" checks the
            // box.
            cbSelectDevice.IsChecked = _pinpads.GetAttribute(@"SelectedDevice").Equals(DeviceName);
            _elem = StaticMethods.GetElement(_pinpads, @"S80");
            // Upper-casing gives a consistent port name, so a stored "com3" shows as "COM3".
            cbPort.Text = _elem.GetAttribute(@"Port").ToUpper();
            // A blank CommType attribute falls back to "COM".
            cbCommType.Text = string.IsNullOrWhiteSpace(_elem.GetAttribute(ComType)) ? COM : _elem.GetAttribute(ComType);
            var retrievedPort = _elem.GetAttribute(TcpPort);
            tbIpPort.Text = string.IsNullOrWhiteSpace(retrievedPort) ? DefaultTcpPort : retrievedPort;
            tbIpAddress.Text = _elem.GetAttribute(Ip);
            cbAllowManualEntry.IsChecked = StaticMethods.GetBoolField(_elem, ManualEntryAllowed, true);
            // This mirrors the CbAllowManualEntry handlers so the two boxes agree on load. When
            // manual entry is off, the stored DefaultToManual value is ignored and forced to
            // false, so the next Save writes False.
            if (cbAllowManualEntry.IsChecked.Value)
            {
                cbDefaultToManual.IsEnabled = true;
                cbDefaultToManual.IsChecked = StaticMethods.GetBoolField(_elem, DefaultToManual);
            }
            else
            {
                cbDefaultToManual.IsChecked = false;
                cbDefaultToManual.IsEnabled = false;
            }
            cbTransArmor.IsChecked = StaticMethods.GetBoolField(_elem, TransArmor);
            _ignore = false;
        }
        /// <summary>
        /// Returns false without writing anything if PaxLogCheck fails or a required field is
        /// blank. Booleans are stored through bool.ToString, as "True" or "False". SetDevice then
        /// reloads the driver with the saved port.
        /// </summary>
        public bool Save()
        {
            if (!StaticMethods.PaxLogCheck()) return false;
            // Index 1 is the layout that shows only the COM port, so it needs a port. Index 0
            // shows the IP fields, so it needs an address and a TCP port. Fields of the inactive
            // mode are not checked but are still saved.
            if (cbCommType.SelectedIndex == 1 && string.IsNullOrWhiteSpace(cbPort.Text))
            {
                MessageBus.Send(new ShowAlertMessage {Message = @"Please select a port."});
                cbPort.Focus();
                return false;
            }
            if (cbCommType.SelectedIndex == 0 && string.IsNullOrWhiteSpace(tbIpAddress.Text))
            {
                MessageBus.Send(new ShowAlertMessage { Message = @"Please specify an Ip Address." });
                tbIpAddress.Focus();
                return false;
            }
            if (cbCommType.SelectedIndex == 0 && string.IsNullOrWhiteSpace(tbIpPort.Text))
            {
                MessageBus.Send(new ShowAlertMessage { Message = @"Please specify a TCP Port" });
                tbIpPort.Focus();
                return false;
            }
            _elem.SetAttribute(@"Port", cbPort.Text);
            _elem.SetAttribute(ComType, cbCommType.Text);
            _elem.SetAttribute(Ip, tbIpAddress.Text);
            _elem.SetAttribute(TcpPort, tbIpPort.Text);
            _elem.SetAttribute(ManualEntryAllowed, cbAllowManualEntry.IsChecked.Value.ToString());
            _elem.SetAttribute(TransArmor, cbTransArmor.IsChecked.Value.ToString());
            _elem.SetAttribute(DefaultToManual, cbDefaultToManual.IsChecked.Value.ToString());
            SetDevice();
            return true;
        }

        public void Dispose()
        {
            // The dispatcher belongs to the window hosting this panel, so it is left running.
        }

        /// <summary>
        /// Index 1 shows the COM port panel; any other index, including 0 and -1, shows the IP
        /// address and TCP port panels. Hidden, unlike Collapsed, keeps the hidden panels' layout
        /// space.
        /// </summary>
        private void CbCommType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCommType.SelectedIndex == 1)
            {
                stpTcpPort.Visibility = stpIpAddress.Visibility = System.Windows.Visibility.Hidden;
                stpComPort.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                stpTcpPort.Visibility = stpIpAddress.Visibility = System.Windows.Visibility.Visible;
                stpComPort.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Does nothing until an action is chosen and Save succeeds. The button stays disabled
        /// until the chosen action reports back.
        /// </summary>
        private void btnStartProcess_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cbActions.SelectedIndex == -1) return;
            if (!Save()) return;
            btnStartProcess.IsEnabled = false;
            SetDevice();
            switch (cbActions.SelectedIndex)
            {
                case 0: //IsActive
                    {
                        // The device call runs on a background thread so the UI stays responsive.
                        // IsBackground stops the thread from keeping the process alive. The button
                        // is re-enabled through the Dispatcher because it belongs to the UI
                        // thread.
                        new Thread(() =>
                        {
                            var val = _easyIntegrator.TheDevice.IsActive();
                            MessageBus.Send(new ShowAlertMessage { Message = val ? "Success" : "Cannot connect to S80" });
                            Dispatcher.BeginInvoke(new System.Action(()=>btnStartProcess.IsEnabled= true));
                        }) { IsBackground = true }.Start();
                        break;
                    }
                case 1: //RebootAPD
                    {
                        new Thread(() =>
                        {
                            var val = _easyIntegrator.TheDevice.Reboot();
                            MessageBus.Send(new ShowAlertMessage { Message = val ? "Success" : "Cannot connect to S80" });
                            Dispatcher.BeginInvoke(new System.Action(() => btnStartProcess.IsEnabled = true));
                        }) { IsBackground = true }.Start();
                        break;
                    }
                // The confirmation dialog is shown on a new STA thread, since WPF windows need an
                // STA thread. Join waits for that thread to finish, so success is read only after
                // the thread has set it.
                case 2: // SetDateTime
                    {
                        if (!Save()) return;
                        var success = false;
                        var thread = new Thread(() =>
                        {
                            // The terminal's dateTime variable is expected as 14 digits in
                            // yyyyMMddHHmmss order, the same format used when writing it back.
                            var termTime = GetVariable(@"dateTime");
                            if (string.IsNullOrWhiteSpace(termTime) || !DateTime.TryParseExact(termTime, @"yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                            {
                                // ParseExact throws on any value that is not exactly 14 digits in
                                // yyyyMMddHHmmss order, so a blank or malformed reply is caught here.
                                MessageBus.Send(new ShowAlertMessage { Message = @"Terminal returned invalid date time." });
                                // Leaving the lambda here keeps success false, so the caller then
                                // shows "Not Updated."
                                return;
                            }
                            var termDateTime = DateTime.ParseExact(termTime, @"yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                            var currDateTime = DateTime.Now;
                            // The thread-scoped lifestyle gives this thread its own container
                            // scope. Scoped instances resolved inside it end with the using block.
                            using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                            {
                                var dialog = IOC.Kernel.Container.GetInstance<IBritetecDialog>();
                                var vm = dialog.SetViewModel<IBritetecQuestionDialogViewModel>();
                                vm.Title = @"Terminal Time";
                                vm.Message = $@"Current Terminal Time is: {termDateTime}{Environment.NewLine}{Environment.NewLine}Set Time to: {currDateTime:G}";
                                dialog.ShowDialog();
                                // SetVariable runs only if the user confirms, and it sends the
                                // time captured before the dialog opened.
                                if (vm.Result)
                                {
                                    success = SetVariable(@"dateTime", currDateTime.ToString(@"yyyyMMddHHmmss"));
                                }
                            }
                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                        thread.Join();
                        MessageBus.Send(new ShowAlertMessage { Message = success ? "Terminal Time Updated!" : "Not Updated." });
                        Dispatcher.BeginInvoke(new System.Action(() => btnStartProcess.IsEnabled = true));
                        break;
                    }
            }
        }

        /// <summary>
        /// Refuses activation while ComputerId is blank. The checkbox is reset with _ignore set so
        /// the Unchecked handler does not clear the selection.
        /// </summary>
        private void cbSelectDevice_Checked(object sender, RoutedEventArgs e)
        {
            if (_ignore) return;
            if (string.IsNullOrWhiteSpace(_easyIntegrator.ConfigFields.ComputerId))
            {
                MessageBus.Send(new ShowAlertMessage { Message = @"Cannot activate device without a valid LID and CID." });
                _ignore = true;
                cbSelectDevice.IsChecked = false;
                _ignore = false;
                return;
            }
            UpdateSelectedDevice(DeviceName);
        }

        private void cbSelectDevice_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_ignore) return;
            UpdateSelectedDevice(string.Empty);
        }

        /// <summary>
        /// value is DeviceName to select this pinpad or empty to clear it. If PaxLogCheck or
        /// CheckSecurity fails, the checkbox is flipped back without re-entering the handlers and
        /// the document is left untouched.
        /// </summary>
        private void UpdateSelectedDevice(string value)
        {
            if (!StaticMethods.PaxLogCheck())
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
                return;
            }
            if (!SecurityHelper.CheckSecurity(_easyIntegrator))
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
                return;
            }
            _pinpads.SetAttribute(@"SelectedDevice", value);
            MessageBus.Send(new DeviceSelected());
        }
        #region IDeviceControlInterface
        /// <summary>
        /// Re-reads SelectedDevice from the document and updates the checkbox with the handlers
        /// suppressed, so nothing is written back or broadcast.
        /// </summary>
        public void UpdateSelectedDeviceState()
        {
            _ignore = true;
            cbSelectDevice.IsChecked = _pinpads.GetAttribute(@"SelectedDevice").Equals(DeviceName);
            _ignore = false;
        }
        #endregion

        /// <summary>
        /// A blank name returns an empty string without touching the device. Otherwise TheDevice
        /// must be castable to IPax, which SetDevice ensures by loading the S80 driver.
        /// </summary>
        private string GetVariable(string varName)
        {
            return string.IsNullOrWhiteSpace(varName) ? string.Empty : ((IPax)_easyIntegrator.TheDevice).GetVariable(varName);
        }

        /// <summary>
        /// Returns false for a blank name or value without calling the device; otherwise it returns
        /// the device's own result.
        /// </summary>
        private bool SetVariable(string varName, string varValue)
        {
            if (string.IsNullOrWhiteSpace(varName)) return false;
            return !string.IsNullOrWhiteSpace(varValue) && ((IPax)_easyIntegrator.TheDevice).SetVariable(varName, varValue);
        }

        private void CbAllowManualEntry_OnChecked(object sender, RoutedEventArgs e)
        {
            cbDefaultToManual.IsEnabled = true;
        }

        /// <summary>
        /// Unchecking manual entry also clears and locks DefaultToManual, matching the rule applied
        /// on load.
        /// </summary>
        private void CbAllowManualEntry_OnUnchecked(object sender, RoutedEventArgs e)
        {
            cbDefaultToManual.IsChecked = false;
            cbDefaultToManual.IsEnabled = false;
        }

        /// <summary>
        /// Replaces the integrator's device with a freshly loaded S80 driver and sets its port from
        /// cbPort.Text. The port is set whatever link type is chosen.
        /// </summary>
        private void SetDevice()
        {
            _easyIntegrator.TheDevice = (IDevice)BritetecHAL.BritetecHal.LoadAssembly<IPax>(_easyIntegrator, @"ZalraVex.S80.dll", @"ZalraVex.S80.S80");
            _easyIntegrator.TheDevice.SetPort(cbPort.Text);
        }
    }
    }
