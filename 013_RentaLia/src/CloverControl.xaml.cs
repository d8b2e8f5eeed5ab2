/*
 * Edits and tests one pinpad's settings, kept as attributes on the DEVICENAME element under
 * Devices/Pinpads in the integrator's DocParams XML. The constructor copies those attributes into
 * the controls and fills in defaults for blanks. Save checks the endpoint fields, writes every
 * control back to the same element and, once the advanced panel has been opened, returns that
 * panel's Save result as well. The start button saves, loads the device through SetDevice and runs
 * the action picked in cbActions on a background task, waiting for its result. The _ignore and
 * _ignoreTestModeSecurity flags silence checkbox handlers while the code itself sets those boxes,
 * so loading values does not re-select the device or ask for a password.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using ZalraVex.Interface;
using BritetecHAL;
using HardwareLibrary;
using IOC;
using Messaging;
using Messaging.Messages;
using SimpleInjector.Lifestyles;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for CloverControl.xaml
    /// </summary>
    public partial class CloverControl : UserControl, ICloverControl
    {
        /// <summary>
        /// Shared host object that supplies the settings XML, the log, the config fields, the
        /// loaded device and the test-mode flag.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;

        /// <summary>
        /// This device's own settings element; every load and save reads and writes its attributes.
        /// </summary>
        private readonly XmlElement _elem;

        /// <summary>
        /// Parent of all pinpad elements; its SelectedDevice attribute names the one active device,
        /// so checking the box here changes which device is active.
        /// </summary>
        private readonly XmlElement _pinpads;
        /// <summary>
        /// Stays null until the advanced panel is opened; while it is null, Save's result comes
        /// from this panel alone.
        /// </summary>
        private UserControl _advancedSettingsControl;

        /// <summary>
        /// Element name under Pinpads, and the value SelectedDevice must equal for this panel's
        /// select box to be checked.
        /// </summary>
        private const string DEVICENAME = "Clover";
       
        private const string SUBTYPE = "SubType";
        private const string REMOTEAPPLICATIONID = "RemoteApplicationId";

        private const string POSNAME = "POSName";

        private const string CONNECTIONTYPE = "ConnectionType";
        private const string SERIALNUMBER = "SerialNumber";
        private const string IPADDRESS = "IPAddress";
        private const string PORTNUMBER = "PortNumber";
        private const string ISLOGGINGENABLED = "IsLoggingEnabled";
        private const string LOGLENGTH = "LogMessageLength";
        private const string PINGTIMEINSECONDS = "PingTimeInSeconds";

        /// <summary>
        /// Save writes one of these two into REMOTEAPPLICATIONID, chosen by the sandbox box.
        /// </summary>
        private const string SANDBOX_REMOTE_APPLICATION_ID = "<SANDBOX_REMOTE_APPLICATION_ID>";
        private const string PROD_REMOTE_APPLICATION_ID = "<PROD_REMOTE_APPLICATION_ID>";
        /// <summary>
        /// Port shown when the stored port is blank.
        /// </summary>
        private const string DEFAULT_PORT_NUMBER = "12345";

        private const string DEFAULT_SUBTYPE = "Flex";
        private const string DEFAULT_LOGLENGTH = "1000";
        /// <summary>
        /// Written as the IP address whenever the serial-number endpoint is chosen.
        /// </summary>
        private const string DEFAULT_IPADDRESS = "<IPADDRESS>";

        /// <summary>
        /// Attribute names for the payment options that the constructor loads and Save writes back.
        /// </summary>
        private const string TIPMODE = "TipMode";
        private const string SIGNATURELOCATION = "SignatureLocation";
        private const string DISABLECASHBACK = "DisableCashback";
        private const string DISABLERESTARTFAILEDTXN = "DisableRestartFailedTxn";
        private const string DISABLEPRINTING = "DisablePrinting";
        private const string DISABLERECEIPTOPTIONS = "DisableReceiptOptions";
        private const string DISABLEDUPLICATECHECKING = "DisableDuplicateChecking";
        private const string AUTOACCEPTSIGNATURE = "AutoAcceptSignature";
        private const string AUTOACCEPTPAYMENTS = "AutoAcceptPayments";
        private const string REQUIREVOICEAUTH = "RequireVoiceAuth";
        private const string TRANSACTIONTIMEOUT = "TransactionTimeout";
        private const string CARDENTRY = "CardEntry";
        private const string CARDNOTPRESENT = "CardNotPresent";
        private const string ONSCREEN = "OnScreen";
        private const string NONE = "None";
        private const string TOKENMETHOD = "TokenMethod";

        /// <summary>
        /// The user can change either of these boxes only after the password prompt in the handlers
        /// at the end.
        /// </summary>
        private const string ISCLOVERSANDBOX = "IsCloverSandBox";
        private const string ISSECURECONNECTION = "IsSecureConnection";
        /// <summary>
        /// Refreshed from the device after each start-button action and copied into tbSerialNumber.
        /// </summary>
        private string SerialNumber { get; set; }
        /// <summary>
        /// True only while the constructor restores the sandbox and secure boxes, so their handlers
        /// skip the password prompt.
        /// </summary>
        bool _ignoreTestModeSecurity = false;

        /// <summary>
        /// The kiosk tender type.
        /// </summary>
        private const int ENABLE_KIOSK_ENTRY_METHODS = 0x08000;

        /// <summary>
        /// The card entry method magnetic stripe 
        /// </summary>
        private const int CARD_ENTRY_METHOD_MAG_STRIPE = 0x08101;

        /// <summary>
        /// The card entry method encoded chip card 
        /// </summary>
        private const int CARD_ENTRY_METHOD_ICC_CONTACT = 0x08202;

        /// <summary>
        /// The card entry method contactless
        /// </summary>
        private const int CARD_ENTRY_METHOD_NFC_CONTACTLESS = 0x08404;

        /// <summary>
        /// The manual card entry method
        /// </summary>
        private const int CARD_ENTRY_METHOD_MANUAL = 0x08808;

        /// <summary>
        /// Packs the four entry checkboxes into one int stored under CARDENTRY. Every flag carries
        /// the 0x8000 bit plus its own low bits, so the getter ORs them and the setter tests each
        /// whole mask: swipe and chip give 0x8101 | 0x8202 = 0x8303 (33539), and setting 33539
        /// checks only those two, since 33539 &amp; 0x8808 is 0x8000, not 0x8808.
        /// </summary>
        public int CardEntryMethod
        {
            get
            {
                // With no box checked the result is 0, not the 0x8000 base bit.
                int cem = 0;

                if (chkCNP.IsChecked == true)
                {
                    cem |= CARD_ENTRY_METHOD_MANUAL;
                }

                if (chkSwipe.IsChecked == true)
                {
                    cem |= CARD_ENTRY_METHOD_MAG_STRIPE;
                }

                if (chkChip.IsChecked == true)
                {
                    cem |= CARD_ENTRY_METHOD_ICC_CONTACT;
                }

                if (chkContactless.IsChecked == true)
                {
                    cem |= CARD_ENTRY_METHOD_NFC_CONTACTLESS;
                }

                return cem;
            }

            set
            {
                // Every box is assigned, so any flag missing from the value unchecks its box.
                chkCNP.IsChecked = ((value & CARD_ENTRY_METHOD_MANUAL) == CARD_ENTRY_METHOD_MANUAL );
                chkSwipe.IsChecked = ((value & CARD_ENTRY_METHOD_MAG_STRIPE) == CARD_ENTRY_METHOD_MAG_STRIPE);
                chkChip.IsChecked = ((value & CARD_ENTRY_METHOD_ICC_CONTACT) == CARD_ENTRY_METHOD_ICC_CONTACT);
                chkContactless.IsChecked = ((value & CARD_ENTRY_METHOD_NFC_CONTACTLESS) == CARD_ENTRY_METHOD_NFC_CONTACTLESS);
            }
        }



        public object DeviceConnector { get; set; }

        /// <summary>
        /// Starts true so checkbox events raised while the XAML loads and the constructor fills the
        /// controls do nothing; the constructor clears it at its end.
        /// </summary>
        private bool _ignore = true;

        /// <summary>
        /// Matches any run of characters other than digits, dot and minus; text counts as allowed
        /// only when nothing matches.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text

        public CloverControl(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();
            // Walks Devices, then Pinpads, then this device's element; the GetAttribute and
            // GetField calls below dereference the results.
            var devicesElement = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            
            _pinpads = StaticMethods.GetElement(devicesElement, "Pinpads");
            _elem = StaticMethods.GetElement(_pinpads, DEVICENAME);
            

            // The box is checked only when SelectedDevice equals DEVICENAME exactly; string.Equals
            // compares case-sensitively.
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DEVICENAME);

            // When the global voice-auth switch is on, this box is locked here and forced
            // unchecked further down.
            if (StaticMethods.DisableVoiceAuthIsChecked)
            {
                chkRequireVoiceAuth.IsEnabled = false;
            }

            // IPADDRESS is passed as the fallback, so every stored value other than IPADDRESS
            // selects the serial-number endpoint.
            var ConnectionType = StaticMethods.GetField(_elem, CONNECTIONTYPE, IPADDRESS);
            if (ConnectionType.Equals(IPADDRESS))
            {
                rbSerialNumber.IsChecked = false;
                rbIpAddress.IsChecked = true;
                lblIpAddress.IsEnabled = true;
                tbIpAddress.IsEnabled = true;
                tbIpAddress.Text = StaticMethods.GetField(_elem, IPADDRESS);
                tbSerialNumber.Text = StaticMethods.GetField(_elem, SERIALNUMBER);
            }
            else
            {
                // Serial-number mode disables the address input and leaves tbIpAddress empty,
                // because only the serial is loaded.
                rbSerialNumber.IsChecked = true;
                rbIpAddress.IsChecked = false;
                lblIpAddress.IsEnabled = false;
                tbIpAddress.IsEnabled = false;
                tbSerialNumber.Text = StaticMethods.GetField(_elem, SERIALNUMBER);
            }

            // Raised around these two assignments so their Checked and Unchecked handlers skip the
            // password dialog while saved values are restored.
            _ignoreTestModeSecurity = true;

            chkSandBox.IsChecked = StaticMethods.GetBoolField(_elem, ISCLOVERSANDBOX, false);
            chkSecure.IsChecked = StaticMethods.GetBoolField(_elem, ISSECURECONNECTION, true);
            _ignoreTestModeSecurity = false;

            tbPosName.Text = StaticMethods.GetField(_elem, POSNAME);
            // A blank name falls back to the machine name; Save applies the same rule.
            if (string.IsNullOrEmpty(tbPosName.Text))
            {
                tbPosName.Text = Environment.MachineName;
            }

            tbPort.Text = StaticMethods.GetField(_elem, PORTNUMBER);
            if (string.IsNullOrEmpty(tbPort.Text))
            {
                tbPort.Text = DEFAULT_PORT_NUMBER;
            }

            chkLogging.IsChecked = StaticMethods.GetBoolField(_elem, ISLOGGINGENABLED, true);

            tbLogLength.Text = StaticMethods.GetField(_elem, LOGLENGTH);
            if (string.IsNullOrEmpty(tbLogLength.Text))
            {
                tbLogLength.Text = DEFAULT_LOGLENGTH;
            }

            // A blank ping time becomes 1.
            tbPingTime.Text = StaticMethods.GetField(_elem, PINGTIMEINSECONDS);
            if (string.IsNullOrEmpty(tbPingTime.Text))
            {
                tbPingTime.Text = "1";
            }

            // The stored number is used as the combo index directly; Save writes SelectedIndex
            // back, or 0 when nothing is selected.
            cbTipMode.SelectedIndex = StaticMethods.GetIntField(_elem, TIPMODE, 0);

            var sigLocation = StaticMethods.GetField(_elem, SIGNATURELOCATION);
            // A missing or whitespace location is shown as NONE.
            cbSigLocation.Text = string.IsNullOrWhiteSpace(sigLocation) ? NONE : sigLocation;

            chkDisableCashback.IsChecked = StaticMethods.GetBoolField(_elem, DISABLECASHBACK, true);
            chkDisableRestartFailTxn.IsChecked = StaticMethods.GetBoolField(_elem, DISABLERESTARTFAILEDTXN, true);
            chkDisablePrinting.IsChecked = StaticMethods.GetBoolField(_elem, DISABLEPRINTING, true);
            chkDisableReceiptOptions.IsChecked = StaticMethods.GetBoolField(_elem, DISABLERECEIPTOPTIONS, true);
            chkDisableDupCheck.IsChecked = StaticMethods.GetBoolField(_elem, DISABLEDUPLICATECHECKING, false);
            chkAutoAcceptSignature.IsChecked = StaticMethods.GetBoolField(_elem, AUTOACCEPTSIGNATURE, false);
            chkAutoAcceptPayment.IsChecked = StaticMethods.GetBoolField(_elem, AUTOACCEPTPAYMENTS, false);
            // The global switch wins: while it is on, the box is unchecked whatever was stored,
            // and Save then leaves REQUIREVOICEAUTH untouched.
            chkRequireVoiceAuth.IsChecked = !StaticMethods.DisableVoiceAuthIsChecked && StaticMethods.GetBoolField(_elem, REQUIREVOICEAUTH, true);

            tbTransactionTimeout.Text = StaticMethods.GetField(_elem, TRANSACTIONTIMEOUT);
            // Token method defaults to index 1 here, while Save writes 0 when nothing is selected.
            cbTokenMethod.SelectedIndex = StaticMethods.GetIntField(_elem, TOKENMETHOD, 1);
            if (string.IsNullOrEmpty(tbTransactionTimeout.Text))
            {
                // A blank timeout becomes 60.
                tbTransactionTimeout.Text = "60";
            }

            try
            {
                // Convert.ToInt32 throws on text that is not an int, which sends control to the
                // catch below and its default.
                CardEntryMethod = Convert.ToInt32(StaticMethods.GetField(_elem, CARDENTRY));  
            }
            catch (Exception ex)
            {
                _easyIntegrator.Log.log(
                    $"Exception in Loading Card Entry Method. Defaulting to Swipe, Chip and Contactless - {ex.Message}",
                            Verbosity.Info);
                // Fallback mask 0x8101 | 0x8202 | 0x8404 = 0x8707 (34567), which means swipe, chip
                // and contactless on and manual entry off.
                CardEntryMethod = CARD_ENTRY_METHOD_MAG_STRIPE | CARD_ENTRY_METHOD_ICC_CONTACT | CARD_ENTRY_METHOD_NFC_CONTACTLESS;
            }
            // Runs after CardEntryMethod, so the CARDNOTPRESENT attribute, not the manual bit in
            // CARDENTRY, decides the chkCNP box.
            chkCNP.IsChecked = StaticMethods.GetBoolField(_elem, CARDNOTPRESENT, false);
            // From here on, user clicks on cbSelectDevice reach UpdateSelectedDevice.
            _ignore = false;
        }

        /// <summary>
        /// Saves the User Control variables
        /// </summary>
        public bool Save()
        {
            // Each failed check shows an alert, focuses the offending box and returns false before
            // any attribute is written.
            bool retval = false;
            if (rbIpAddress.IsChecked == false && rbSerialNumber.IsChecked == false)
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Please select the EndPoint Option."});
                rbSerialNumber.Focus();
                return retval;
            }

            // A serial number is required in both endpoint modes; IP mode also needs an address.
            if (rbSerialNumber.IsChecked == true && string.IsNullOrWhiteSpace(tbSerialNumber.Text))
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Please specify the SerialNumber."});
                tbSerialNumber.Focus();
                return retval;
            }
            if (rbIpAddress.IsChecked == true)
            {
                if (string.IsNullOrWhiteSpace(tbSerialNumber.Text))
                {
                    MessageBus.Send(new ShowAlertMessage { Message = "Please specify the SerialNumber."});
                    tbSerialNumber.Focus();
                    return retval;
                }
                if (string.IsNullOrWhiteSpace(tbIpAddress.Text))
                {
                    MessageBus.Send(new ShowAlertMessage { Message = "Please specify the IPAddress."});
                    tbIpAddress.Focus();
                    return retval;
                }
            }
            // The port is only checked for being blank; nothing checks that it is numeric.
            if (string.IsNullOrWhiteSpace(tbPort.Text))
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Please specify the Port Number."});
                tbPort.Focus();
                return retval;
            }
            // SubType is overwritten with DEFAULT_SUBTYPE on every save.
            _elem.SetAttribute(SUBTYPE, DEFAULT_SUBTYPE);
            
            var strConnectionType = StaticMethods.GetField(_elem, CONNECTIONTYPE);
            if (rbIpAddress.IsChecked == true)
            {
                _elem.SetAttribute(CONNECTIONTYPE, IPADDRESS);
                _elem.SetAttribute(IPADDRESS, tbIpAddress.Text);
                _elem.SetAttribute(SERIALNUMBER, tbSerialNumber.Text);
            }
            else
            {
                _elem.SetAttribute(CONNECTIONTYPE, SERIALNUMBER);
                // Serial mode overwrites the stored address with DEFAULT_IPADDRESS, so a
                // previously typed address is dropped.
                _elem.SetAttribute(IPADDRESS, DEFAULT_IPADDRESS);
                _elem.SetAttribute(SERIALNUMBER, tbSerialNumber.Text);
            }

            // The bool? ToString writes "True" or "False", or an empty string when the box holds
            // null.
            _elem.SetAttribute(ISCLOVERSANDBOX, chkSandBox.IsChecked.ToString());
            // The remote application id follows the sandbox box on every save, so toggling sandbox
            // switches which id is stored.
            if (chkSandBox.IsChecked == true)
            {
                _elem.SetAttribute(REMOTEAPPLICATIONID, SANDBOX_REMOTE_APPLICATION_ID);
            }
            else
            {
                _elem.SetAttribute(REMOTEAPPLICATIONID, PROD_REMOTE_APPLICATION_ID);
            }
            _elem.SetAttribute(ISSECURECONNECTION, chkSecure.IsChecked.ToString());

            // The machine-name fallback is put into the box too, so the screen shows the value
            // that gets saved.
            if (string.IsNullOrEmpty(tbPosName.Text))
            {
                tbPosName.Text = Environment.MachineName;
            }


            _elem.SetAttribute(POSNAME, tbPosName.Text);
            _elem.SetAttribute(PORTNUMBER, tbPort.Text);
            _elem.SetAttribute(ISLOGGINGENABLED, chkLogging.IsChecked.ToString());
            _elem.SetAttribute(LOGLENGTH, tbLogLength.Text);
            _elem.SetAttribute(PINGTIMEINSECONDS, tbPingTime.Text);
            // SelectedIndex is -1 when nothing is chosen, and 0 is written in that case.
            _elem.SetAttribute(TIPMODE, cbTipMode.SelectedIndex != -1 ? cbTipMode.SelectedIndex.ToString() : "0");
            _elem.SetAttribute(SIGNATURELOCATION, cbSigLocation.Text);
            _elem.SetAttribute(DISABLECASHBACK, chkDisableCashback.IsChecked.ToString());
            _elem.SetAttribute(DISABLERESTARTFAILEDTXN, chkDisableRestartFailTxn.IsChecked.ToString());
            _elem.SetAttribute(DISABLEPRINTING, chkDisablePrinting.IsChecked.ToString());
            _elem.SetAttribute(DISABLERECEIPTOPTIONS, chkDisableReceiptOptions.IsChecked.ToString());
            _elem.SetAttribute(DISABLEDUPLICATECHECKING, chkDisableDupCheck.IsChecked.ToString());
            _elem.SetAttribute(AUTOACCEPTSIGNATURE, chkAutoAcceptSignature.IsChecked.ToString());
            _elem.SetAttribute(AUTOACCEPTPAYMENTS, chkAutoAcceptPayment.IsChecked.ToString());
            // Skipped while the global switch is on, which leaves any earlier stored value in
            // place.
            if (!StaticMethods.DisableVoiceAuthIsChecked)
            {
                _elem.SetAttribute(REQUIREVOICEAUTH, chkRequireVoiceAuth.IsChecked.ToString());
            }
            _elem.SetAttribute(TRANSACTIONTIMEOUT, tbTransactionTimeout.Text);
            // Stores the packed mask, manual bit included, alongside the separate CARDNOTPRESENT
            // flag.
            _elem.SetAttribute(CARDENTRY, CardEntryMethod.ToString());
            _elem.SetAttribute(CARDNOTPRESENT, chkCNP.IsChecked.ToString());
            _elem.SetAttribute(TOKENMETHOD, cbTokenMethod.SelectedIndex != -1 ? cbTokenMethod.SelectedIndex.ToString() : "0");
            // Reloads the device after the attributes are written, so TheDevice is replaced on
            // every save that passes the checks.
            SetDevice();
            retval = true;
            // Once the advanced panel has been shown, its Save decides the return value, so a
            // failure there makes the whole save report false even though this panel's attributes
            // are already written.
            if (_advancedSettingsControl != null)
            {
                retval = ((IDeviceControl)_advancedSettingsControl).Save();
            }
            return retval;
        }
        public void Dispose()
        {
            // The dispatcher belongs to the window hosting this panel, so it is left running.
        }
        /// <summary>
        /// Activation needs a ComputerId; without one the box is unchecked again under _ignore, so
        /// this handler is not re-entered.
        /// </summary>
        private void cbSelectDevice_Checked(object sender, RoutedEventArgs e)
        {
            if (_ignore)
                return;

            if (string.IsNullOrWhiteSpace(_easyIntegrator.ConfigFields.ComputerId))
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Cannot activate device without a valid LID and CID." });
                _ignore = true;
                cbSelectDevice.IsChecked = false;
                _ignore = false;
            }
            else
                UpdateSelectedDevice(DEVICENAME);
        }

        /// <summary>
        /// Clearing the box writes an empty SelectedDevice, which leaves no device selected.
        /// </summary>
        private void cbSelectDevice_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_ignore)
                return;

            UpdateSelectedDevice(string.Empty);
        }

        /// <summary>
        /// Updates the selcted device for the easy integrator
        /// </summary>
        private void UpdateSelectedDevice(string value)
        {
            // Two gates run in order; if either fails, the box flips back to its previous state
            // and the XML is left unchanged, with _ignore set so the flip does not call this
            // method again.
            if (!StaticMethods.PaxLogCheck())
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
            }
            else if (!SecurityHelper.CheckSecurity(_easyIntegrator))
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
            }
            else
            {
                // Writes to the shared Pinpads element, then broadcasts DeviceSelected on the
                // message bus.
                _pinpads.SetAttribute("SelectedDevice", value);
                Messaging.MessageBus.Send(new DeviceSelected());
            }
        }

        /// <summary>
        /// Re-reads SelectedDevice into the box without running the Checked or Unchecked handlers.
        /// </summary>
        public void UpdateSelectedDeviceState()
        {
            _ignore = true;
            cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DEVICENAME);
            _ignore = false;
        }

        /// <summary>
        /// Stops when Save fails its checks; otherwise loads a fresh device and runs the action at
        /// cbActions' index, from 0 for pairing to 6 for the thank-you screen.
        /// </summary>
        private void btnStartProcess_Click(object sender, RoutedEventArgs e)
        {
            if (!Save())
                return;

            SetDevice();

            // Indexes follow the combo's item order; index 4 is also the one that shows the
            // log-length box.
            switch (cbActions.SelectedIndex)
            {
                case 0:
                    PairDevice();
                    break;
                
                case 1:
                    ReadCard();
                    break;

                case 2:
                    ResetDevice();
                    break;

                case 3:
                    CheckDeviceStatus();
                    break;

                case 4:
                    SetDeviceLogLength();
                    break;

                case 5:
                    ShowWelcome();
                    break;

                case 6:
                    ShowThankYou();
                    break;

                // An unknown index returns before the serial number is read back.
                default:
                    return;
            }

            // Shows whatever serial the device now reports, replacing the text that was typed.
            SerialNumber = ((IClover)_easyIntegrator.TheDevice).SerialNumber;
            tbSerialNumber.Text = SerialNumber;

        }

        /// <summary>
        /// Each action method below follows one pattern: disable the start button, run the device
        /// call on a LongRunning task, then read task.Result, so the calling UI thread waits until
        /// the device answers. An exception from the call reaches Result wrapped in an
        /// AggregateException, is logged, and the button is re-enabled.
        /// </summary>
        private void PairDevice()
        {
            try
            {
                btnStartProcess.IsEnabled = false;
                var task = Task.Factory.StartNew(_easyIntegrator.TheDevice.CheckConnection, TaskCreationOptions.LongRunning);

                // Pairing is the only action that alerts on failure; the others only log a
                // failure, and only welcome and thank-you alert on success.
                MessageBus.Send(new ShowAlertMessage { Message = task.Result ? "Success" : Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app});
                _easyIntegrator.Log.log(task.Result ? "Success" : "Cannot connect to Clover", Verbosity.Info);
                // Re-enabling goes through the dispatcher queue, so it takes effect after this
                // handler returns.
                SetStartEnabled(true);
            }
            catch (Exception exception)
            {
                _easyIntegrator.Log.log("Exception in CloverControl.btnTest_Click - " + exception.Message, Verbosity.Info);
                SetStartEnabled(true);
            }
        }
        private void ReadCard()
        {
            try
            {
                btnStartProcess.IsEnabled = false;
                // Reads a card through the device's ReadCard; the outcome is logged but not shown
                // to the user.
                var task = Task.Factory.StartNew(((IClover)_easyIntegrator.TheDevice).ReadCard, TaskCreationOptions.LongRunning);

                _easyIntegrator.Log.log(task.Result ? "Success" : "Cannot connect to Clover", Verbosity.Info);
                SetStartEnabled(true);
            }
            catch (Exception exception)
            {
                _easyIntegrator.Log.log("Exception in CloverControl.btnTest_Click - " + exception.Message, Verbosity.Info);
                SetStartEnabled(true);
            }
        }

        private void ResetDevice()
        {
            try
            {
                btnStartProcess.IsEnabled = false;
                // The lambda wraps ResetDevice so the true argument can be passed.
                var task = Task.Factory.StartNew(() => ((IClover)_easyIntegrator.TheDevice).ResetDevice(true), TaskCreationOptions.LongRunning);

                _easyIntegrator.Log.log(task.Result ? "Success" : "Cannot connect to Clover", Verbosity.Info);
                SetStartEnabled(true);
            }
            catch (Exception exception)
            {
                _easyIntegrator.Log.log("Exception in CloverControl.btnTest_Click - " + exception.Message, Verbosity.Info);
                SetStartEnabled(true);
            }
        }

        private void CheckDeviceStatus()
        {
            try
            {
                btnStartProcess.IsEnabled = false;
                // Runs the device's CheckDeviceStatus; only the log records whether it succeeded.
                var task = Task.Factory.StartNew(((IClover)_easyIntegrator.TheDevice).CheckDeviceStatus, TaskCreationOptions.LongRunning);

                _easyIntegrator.Log.log(task.Result ? "Success" : "Cannot connect to Clover", Verbosity.Info);
                SetStartEnabled(true);
            }
            catch (Exception exception)
            {
                _easyIntegrator.Log.log("Exception in CloverControl.btnTest_Click - " + exception.Message, Verbosity.Info);
                SetStartEnabled(true);
            }
        }

        private void SetDeviceLogLength()
        {
            try
            {
                btnStartProcess.IsEnabled = false;
                // tbLogLength, visible only for this action, has already been written to LOGLENGTH
                // by Save before this runs.
                var task = Task.Factory.StartNew(((IClover)_easyIntegrator.TheDevice).SetLogLength, TaskCreationOptions.LongRunning);

                _easyIntegrator.Log.log(task.Result ? "Success" : "Cannot connect to Clover", Verbosity.Info);
                SetStartEnabled(true);
            }
            catch (Exception exception)
            {
                _easyIntegrator.Log.log("Exception in CloverControl.btnTest_Click - " + exception.Message, Verbosity.Info);
                SetStartEnabled(true);
            }
        }

        private void ShowWelcome()
        {
            try
            {
                btnStartProcess.IsEnabled = false;
                var task = Task.Factory.StartNew(((IClover)_easyIntegrator.TheDevice).ShowWelcome, TaskCreationOptions.LongRunning);

                // Result is read twice; the task has already finished, so the second read returns
                // the same value without waiting.
                if (task.Result)
                {
                    MessageBus.Send(new ShowAlertMessage { Message = "Success" });
                }

                _easyIntegrator.Log.log(task.Result ? "Success" : "Cannot connect to Clover", Verbosity.Info);
                SetStartEnabled(true);
            }
            catch (Exception exception)
            {
                _easyIntegrator.Log.log("Exception in CloverControl.btnTest_Click - " + exception.Message, Verbosity.Info);
                SetStartEnabled(true);
            }
        }

        private void ShowThankYou()
        {
            try
            {
                btnStartProcess.IsEnabled = false;
                // Same shape as ShowWelcome, calling the device's ShowThankYou instead.
                var task = Task.Factory.StartNew(((IClover)_easyIntegrator.TheDevice).ShowThankYou, TaskCreationOptions.LongRunning);

                if (task.Result)
                {
                    MessageBus.Send(new ShowAlertMessage { Message = "Success" });
                }

                _easyIntegrator.Log.log(task.Result ? "Success" : "Cannot connect to Clover", Verbosity.Info);
                SetStartEnabled(true);
            }
            catch (Exception exception)
            {
                _easyIntegrator.Log.log("Exception in CloverControl.btnTest_Click - " + exception.Message, Verbosity.Info);
                SetStartEnabled(true);
            }
        }

        private void SetStartEnabled(bool isEnabled)
        {
            // BeginInvoke queues the change on this control's dispatcher, so this method can be
            // called from any thread.
            this.Dispatcher.BeginInvoke(new Action(() => btnStartProcess.IsEnabled = isEnabled));
        }
        /// <summary>
        /// Instantiate an instance of the Clover Device
        /// </summary>
        /// <returns></returns>
        private IDevice SetDevice()
        {
            // Loads the named type from the named assembly through BritetecHal.LoadAssembly and
            // stores it as TheDevice, replacing the previous device; BtnAdvanced_Click treats a
            // null result as failure.
            _easyIntegrator.TheDevice = BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, "ZalraVex.Clover.dll", "ZalraVex.Clover.Clover");
            return _easyIntegrator.TheDevice;
        }

        /// <summary>
        /// Checks the selected action and either displays or hides Log Size Filter.
        /// </summary>
        private void CbActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can fire while InitializeComponent is still loading the XAML, before
            // these named fields are set.
            if (lblLogLength == null || tbLogLength == null)
                return;

            // Index 4 is the log-length action, the only one that shows tbLogLength.
            if (cbActions.SelectedIndex == 4)
            {
                lblLogLength.Visibility = Visibility.Visible;
                tbLogLength.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden, unlike Collapsed, keeps the controls' layout space reserved.
                lblLogLength.Visibility = Visibility.Hidden;
                tbLogLength.Visibility = Visibility.Hidden;
            }
        }

        //for Entering digits only
        private static bool IsTextAllowed(string text)
        {
            // Empty text has no match and is allowed; "12.5" and "-3" pass, while "1a" fails.
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Sets the validation for Log Size Filter by calling the IsTextAllowed function.
        /// </summary>
        private void TbLogLength_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed characters before they reach the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Sets the validation for Log Size Filter to not accept any text via left-clicking and pasting.
        /// </summary>
        private void TextPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text paste data is always refused, and pasted text is refused as a whole if any
            // character is disallowed.
            if (e.DataObject.GetDataPresent(typeof(System.String)))
            {
                string text = (string)e.DataObject.GetData(typeof(System.String));
                if (!IsTextAllowed(text)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        /// <summary>
        /// Save's result is ignored here, so the advanced panel opens even when the checks failed.
        /// </summary>
        private void BtnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            
            Save();

            // With a null device the method returns and this panel stays in place.
            var dev = SetDevice();

            if (dev == null)
                return;

			//dispose device
			MessageBus.Send(new DisposeDevice());
			// Resolved from the container and set as this control's Content, replacing this
			// panel's own UI; later Save calls include it.
			_advancedSettingsControl = (UserControl)IOC.Kernel.Container.GetInstance<ICloverAdvancedControl>();
            Content = _advancedSettingsControl;
        }

        private void RbIpAddress_Checked(object sender, RoutedEventArgs e)
        {
            SetConnectionType();
        }

        private void RbSerialNumber_Checked(object sender, RoutedEventArgs e)
        {
            SetConnectionType();
        }

        /// <summary>
        /// Both radio handlers share this method; the null checks cover events fired while the XAML
        /// is still loading. With neither button checked, nothing changes.
        /// </summary>
        private void SetConnectionType()
        {
            if (rbIpAddress != null && rbSerialNumber != null && rbIpAddress.IsChecked == true)
            {
                lblIpAddress.IsEnabled = true;
                tbIpAddress.IsEnabled = true;
            }
            else if (rbSerialNumber != null && rbIpAddress != null && rbSerialNumber.IsChecked == true)
            {
                lblIpAddress.IsEnabled = false;
                tbIpAddress.IsEnabled = false;
            }
        }

        /// <summary>
        /// Raises IsTestModeSecurity while the password dialog is open. A user check asks for the
        /// password and unchecks the box again when the dialog is refused; during the constructor's
        /// restore the dialog is skipped.
        /// </summary>
        private void ChkSandBox_Checked(object sender, RoutedEventArgs e)
        {
			_easyIntegrator.IsTestModeSecurity = true;

			if (!_ignoreTestModeSecurity)
			{
				// Opens a thread scope so services registered with ThreadScopedLifestyle can be
				// resolved, and ends it when the block exits.
				using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
				{
					using (var security = Kernel.Container.GetInstance<IEnterPassword>())
					{
						// A false result unchecks the box; that raises Unchecked, not this
						// handler.
						if(!security.ShowDialog().Value)
						{
							chkSandBox.IsChecked = false; return;
						}
					}
				}
			}
			_easyIntegrator.IsTestModeSecurity = false;
		}

        /// <summary>
        /// Mirrors the sandbox handler: turning the secure connection off needs the password, and a
        /// refused prompt checks the box again.
        /// </summary>
        private void ChkSecure_Unchecked(object sender, RoutedEventArgs e)
        {
			_easyIntegrator.IsTestModeSecurity = true;

			if (!_ignoreTestModeSecurity)
			{
				using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
				{
					using (var security = Kernel.Container.GetInstance<IEnterPassword>())
					{
						if(!security.ShowDialog().Value)
						{
							chkSecure.IsChecked = true; return;
						}
					}
				}
			}
			_easyIntegrator.IsTestModeSecurity = false;
		}
    }
}
