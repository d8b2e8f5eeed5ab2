/*
 * Runs a WPF settings dialog. It loads processor, payment, gift, card-sentinel and device settings
 * from the integrator's config fields and parameter XML into controls, and copies them back on
 * save. The constructor fetches the Devices and Params XML elements once and keeps them as fields,
 * and later reads and saves use those element references. Device lists are filled when the device
 * tab is opened. Picking a pinpad loads and caches its user control in gDevices, and
 * DeviceSelected messages on the bus refresh the highlighting. Save copies the controls back to
 * the integrator, and SaveDeviceSettings then sets _deviceSaved, which btnSave_Click checks before
 * it runs install checks and closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using ZalraVex.Interface;
using BritetecHAL;
using Messaging;
using Messaging.Messages;
using SimpleInjector.Lifestyles;

namespace RentaLia
{
    public partial class Setup : Window, ISetup, IDisposable
    {
        /// <summary>
        /// Attribute name read from each device-group element to find the device stored as chosen
        /// for that group.
        /// </summary>
        private const string SelectedDevice = "SelectedDevice";

        /// <summary>
        /// Holds the config fields, communication fields and DocParams that the whole dialog reads
        /// and writes.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;
        /// <summary>
        /// Device-group elements under Devices, kept for the dialog's lifetime. SetSelectedDevices
        /// reads SelectedDevice from them, and the wedge-swiper controls receive the reader
        /// elements.
        /// </summary>
        private readonly XmlElement _pinpads;
        private readonly XmlElement _idTechReader;
        private readonly XmlElement _magTekReader;
        /// <summary>
        /// Params element. Save writes Processor, VerifyInstall and the ACH attributes to it, then
        /// hands it to both setParameters calls.
        /// </summary>
        private readonly XmlElement _parameters;
        /// <summary>
        /// Sentinels element. Its T1Start, T1End, T2Start and T2End attributes are loaded into the
        /// track boxes and written back by Save.
        /// </summary>
        private readonly XmlElement _sentinels;
        /// <summary>
        /// Caches device user controls by device name after alias mapping. Returning to a device
        /// reuses the same control instance and its state instead of loading the assembly again.
        /// </summary>
        private readonly Dictionary<string, UserControl> _loadedDeviceControls = new Dictionary<string, UserControl>();
        /// <summary>
        /// Filled by tcTabs_SelectionChanged. LoadDeviceControl looks names up here, and both of
        /// its shown callers run only after this list has been built.
        /// </summary>
        private IList<DeviceInfo> _presentDevices;
        /// <summary>
        /// Set from config and replaced by SetComputerResult on a successful registration.
        /// btnSave_Click refuses to save for the rapid-connect processor while it is blank.
        /// </summary>
        private string _computerId;
        /// <summary>
        /// True only while the constructor restores the saved test-mode state, so
        /// CbTestMode_OnChecked skips the password prompt for that assignment.
        /// </summary>
        private bool _ignoreTestModeSecurity;
        /// <summary>
        /// Result of the last SaveDeviceSettings call. It stays false until a device save succeeds
        /// or no device control is shown.
        /// </summary>
        private bool _deviceSaved;
        /// <summary>
        /// Screen index picked in cbScreenSetting since the last Save, or -1 if none was picked.
        /// LoadDeviceControl uses it, falling back to the saved ScreenNumber, to set the
        /// Mt30SControl duplicate-check switch.
        /// </summary>
        private int _selectedButNotSavedScreenNumber = -1;

        /// <summary>
        /// Fills the controls in this order: XML sections, config fields, communication fields,
        /// sentinels, registration, then reporting endpoints. The bus handlers registered here are
        /// removed in Dispose.
        /// </summary>
        public Setup(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();
            lblVersion.Content = _easyIntegrator.Version;
            // Any DeviceSelected message re-highlights the stored devices without reloading the
            // pinpad control.
            MessageBus.Receive<DeviceSelected>(this, _ => SetSelectedDevices(false));

            var devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices", true);
            _sentinels = StaticMethods.GetElement(devices, "Sentinels", true);
            _pinpads = StaticMethods.GetElement(devices, "Pinpads", true);
            _idTechReader = StaticMethods.GetElement(devices, "IDTech_Card_Reader", true);
            _magTekReader = StaticMethods.GetElement(devices, "MagTek_Card_Reader", true);
            _parameters = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Params", true);
            _easyIntegrator.SetParams(_easyIntegrator.DocParams.DocumentElement, false);
            cbVerifyInstall.IsChecked = StaticMethods.GetBoolField(_parameters, "VerifyInstall", true);

            // The combo lists the Processors keys. CbProcessor_OnSelectionChanged later maps the
            // chosen key to its value to pick a panel.
            foreach (var processor in _easyIntegrator.ConfigFields.Processors)
                cbProcessor.Items.Add(processor.Key);
            cbProcessor.Text = _easyIntegrator.ConfigFields.Processor;
            // The combo index is the stored screen number, so the combo's item order must match
            // the numbers the config uses.
            cbScreenSetting.SelectedIndex = _easyIntegrator.ConfigFields.ScreenNumber;

            // Three flags map onto one combo and are checked in this priority: result screen gives
            // index 1, no result gives 0, result on error gives 2. If none is set, the combo keeps
            // its default. Save writes the reverse mapping.
            if (_easyIntegrator.ConfigFields.DisplayResultScreen)
                cbResultsSettings.SelectedIndex = 1;
            else if (_easyIntegrator.ConfigFields.DisplayNoResult)
                cbResultsSettings.SelectedIndex = 0;
            else if (_easyIntegrator.ConfigFields.DisplayResultScreenOnError)
                cbResultsSettings.SelectedIndex = 2;

            // ShowVirtualKeyboard is stored as the combo index.
            cbKeyboardSetting.SelectedIndex = _easyIntegrator.ConfigFields.ShowVirtualKeyboard;
            cbProcessAfterSwipe.IsChecked = _easyIntegrator.ConfigFields.ProcessAfterSwipe;
            cbUseTips.IsChecked = _easyIntegrator.ConfigFields.UseTips;
            cbAllowModifyTip.IsChecked = _easyIntegrator.ConfigFields.AllowModifyTip;
            cbCreditDebitRequest.IsChecked = _easyIntegrator.ConfigFields.UseCreditDebit;
            cbDefaultAvsCvvUnchecked.IsChecked = _easyIntegrator.ConfigFields.AvsUnchecked;
            cbDisableVoiceAuth.IsChecked = _easyIntegrator.ConfigFields.DisableVoiceAuth;
            // The static copy is kept in step with the checkbox here and in
            // CbDisableVoiceAuth_CheckedStateChanged.
            StaticMethods.DisableVoiceAuthIsChecked = _easyIntegrator.ConfigFields.DisableVoiceAuth;
            cbUseLevelTwo.IsChecked = _easyIntegrator.ConfigFields.UseLevel2;
            cbUseFees.IsChecked = _easyIntegrator.ConfigFields.UseFees;
            cbPromptForLastFour.IsChecked = _easyIntegrator.ConfigFields.PromptLast4Digits;
            cbImprintCardAlert.IsChecked = _easyIntegrator.ConfigFields.CardAlert;
            cbUserDefinedPath.IsChecked = _easyIntegrator.ConfigFields.UseUserPath;
            tbUserDefinedPath.Text = _easyIntegrator.ConfigFields.UserPath;
            cbUseAchPaymentFormat.IsChecked = _easyIntegrator.ConfigFields.useACHFormat;
            cbUseCardNickName.IsChecked = _easyIntegrator.ConfigFields.UseCardNickname;
            // Selects the saved colon-separated ACH formats in the list box and offers them as
            // default choices.
            PopulateAchInformation(_easyIntegrator.ConfigFields.achFormats, _easyIntegrator.ConfigFields.defaultACHFormat);

            // Guards the assignment so the Checked handler skips the password dialog when the
            // saved state is restored.
            _ignoreTestModeSecurity = true;
            cbTestMode.IsChecked = _easyIntegrator.CommunicationFields.InTestMode;
            _ignoreTestModeSecurity = false;

            // The test URL labels and boxes show only in test mode. The test-mode Checked and
            // Unchecked handlers switch them the same way later.
            var testUrlVisibility = _easyIntegrator.CommunicationFields.InTestMode ? Visibility.Visible : Visibility.Hidden;
            lblTestPrimaryUrl.Visibility = lblTestSecondaryUrl.Visibility = testUrlVisibility;
            tbTestSecondaryUrl.Visibility = testUrlVisibility;
            tbTestPrimaryUrl.Visibility = testUrlVisibility;

            tbMerchantNumber.Text = _easyIntegrator.CommunicationFields.GiftServer;
            tbPassword.Password = _easyIntegrator.CommunicationFields.GiftServerPassword;
            tbTestPrimaryUrl.Text = _easyIntegrator.CommunicationFields.GiftTestPrimaryURL;
            tbTestSecondaryUrl.Text = _easyIntegrator.CommunicationFields.GiftTestSecondaryURL;
            cbLegacyGift.IsChecked = _easyIntegrator.CommunicationFields.LegacyGiftToggle;
            tbServerlessGiftUrl.Text = _easyIntegrator.CommunicationFields.ServerlessGiftUrl;
            // The stored token passes through HardwareLibrary.Hatzfana.iHatzfen before it is
            // shown. Save passes the box text through hatzfen on the way back.
            pbAuthToken.Password = HardwareLibrary.Hatzfana.iHatzfen(_easyIntegrator.CommunicationFields.ServerlessGiftAuthToken);

            // Missing or blank sentinel attributes fall back to the Swipe defaults. Save applies
            // the same fallback, so a blank box never writes a blank attribute.
            var track1End = _sentinels.GetAttribute("T1End");
            var track1Start = _sentinels.GetAttribute("T1Start");
            var track2Start = _sentinels.GetAttribute("T2Start");
            var track2End = _sentinels.GetAttribute("T2End");
            tbTrack1End.Text = string.IsNullOrWhiteSpace(track1End) ? Swipe.T1_END : track1End;
            tbTrack1Start.Text = string.IsNullOrWhiteSpace(track1Start) ? Swipe.T1_START : track1Start;
            tbTrack2Start.Text = string.IsNullOrWhiteSpace(track2Start) ? Swipe.T2_START : track2Start;
            tbTrack2End.Text = string.IsNullOrWhiteSpace(track2End) ? Swipe.T2_END : track2End;

            cbBillingNameRequired.IsChecked = _easyIntegrator.ConfigFields.BillingNameRequired;
            cbAddressRequired.IsChecked = _easyIntegrator.ConfigFields.AddressRequired;
            cbZipRequired.IsChecked = _easyIntegrator.ConfigFields.ZipcodeRequired;
            cbCvvRequired.IsChecked = _easyIntegrator.ConfigFields.CvvRequired;

            // When a location ID is stored, the computer is registered again on every open,
            // synchronously during construction, and the status box shows the result.
            _computerId = _easyIntegrator.ConfigFields.ComputerId;
            tbLocationId.Text = _easyIntegrator.ConfigFields.LocationId;
            if (!string.IsNullOrWhiteSpace(tbLocationId.Text))
                SetComputerResult(HardwareLibrary.VtsUpdate.RegisterComputer(tbLocationId.Text, _easyIntegrator.CommunicationFields.ReportingEndpoint));

            StaticMethods.DisableWPFTabletSupport();

            // On Shutdown, any transaction is cancelled, then DialogResult and Close are posted to
            // the dispatcher when the message arrives off the UI thread.
            MessageBus.Receive<Shutdown>(this, _ =>
            {
                // The cancel goes out before the close is posted or run.
                MessageBus.Send(new CancelTransaction());
                // MethodInvoker wraps the DialogResult assignment as a parameterless delegate that
                // BeginInvoke can queue.
                var setDialogResult = new System.Windows.Forms.MethodInvoker(() => { DialogResult = true; });
                if (!Dispatcher.CheckAccess())
                {
                    // Both calls are queued at the same priority in this order, so DialogResult is
                    // set before Close runs.
                    Dispatcher.BeginInvoke(setDialogResult);
                    Dispatcher.BeginInvoke(new Action(Close));
                }
                else
                {
                    DialogResult = true;
                    Close();
                }
            });

            // Every enum value is listed and the saved endpoint is selected by value. Save casts
            // SelectedItem back to eReportingEndpoint.
            foreach (eReportingEndpoint endpoint in Enum.GetValues(typeof(eReportingEndpoint)))
                cbReportingEndpoint.Items.Add(endpoint);
            cbReportingEndpoint.SelectedItem = _easyIntegrator.CommunicationFields.ReportingEndpoint;
        }

        /// <summary>
        /// Handler passed into the MivoNoNetControl constructor. It tells Checked from Unchecked by
        /// the routed event name: Checked enables manual location ID entry and hides the lookup
        /// button, and Unchecked reverses both.
        /// </summary>
        private void OnUsingEmergePay(object sender, RoutedEventArgs eventArgs)
        {
            if (sender == null) return;

            if (eventArgs.RoutedEvent.Name.Equals("Checked"))
            {
                btnGetLocationId.Visibility = Visibility.Hidden;
                tbLocationId.IsEnabled = true;
            }
            else if (eventArgs.RoutedEvent.Name.Equals("Unchecked"))
            {
                btnGetLocationId.Visibility = Visibility.Visible;
                tbLocationId.IsEnabled = false;
            }
        }

        /// <summary>
        /// Adds the saved formats that exist in lbAchFormats to the default-format combo and
        /// selects them in the list. Example: s = "A:B:X" with list items A and B adds and selects
        /// A and B, and X is dropped. A blank s leaves the combo empty and the list selection
        /// unchanged.
        /// </summary>
        internal void PopulateAchInformation(string s, string defaultItem)
        {
            cbDefaultAchFormat.Items.Clear();
            if (string.IsNullOrWhiteSpace(s)) return;

            var formats = s.Split(':');
            // Matches come out in the order of s. Content is compared with object Equals, so the
            // list item content must be a string equal to the format text.
            var matchingItems = from st in formats
                                from item in lbAchFormats.Items.Cast<ListBoxItem>()
                                where item.Content.Equals(st)
                                select item;

            foreach (var item in matchingItems)
            {
                cbDefaultAchFormat.Items.Add(item.Content);
                lbAchFormats.SelectedItems.Add(lbAchFormats.Items.Cast<ListBoxItem>().FirstOrDefault(lbi => lbi.Content.Equals(item.Content)));
            }

            cbDefaultAchFormat.Text = defaultItem;
        }

        /// <summary>
        /// Reads the stored device names from the three device elements and highlights them in
        /// their lists. With loadPinpad true it also shows the control for the stored pinpad.
        /// </summary>
        private void SetSelectedDevices(bool loadPinpad)
        {
            var pinpad = _pinpads.GetAttribute(SelectedDevice);
            var magTekReader = _magTekReader.GetAttribute(SelectedDevice);
            var idTechReader = _idTechReader.GetAttribute(SelectedDevice);

            SetSelectedDevice(stpPinPads, pinpad);
            if (loadPinpad) LoadDeviceControl(pinpad);
            SetSelectedDevice(stpMagTekReaders, magTekReader);
            SetSelectedDevice(stpIdTechCardReaders, idTechReader);
        }

        /// <summary>
        /// Colours the item whose content equals toSelect green and resets the rest to the normal
        /// font colour. When called off the list's thread, it marshals to the list's dispatcher.
        /// </summary>
        private void SetSelectedDevice(ListBox list, string toSelect)
        {
            // The short lowercase alias is mapped to the full list item name so the comparison can
            // match. GetAttribute returns an empty string for a missing attribute, so an unset
            // device simply highlights nothing.
            if (toSelect.ToLower().Equals("verifone")) toSelect = "VeriFone PINpad 1000SE";

            var britetecSetupGreen = (SolidColorBrush)FindResource("BritetecSetupGreen");
            var britetecSetupTextColor = (SolidColorBrush)FindResource("BritetecSetupFontColor");

            if (!list.CheckAccess())
            {
                // BeginInvoke queues the recolouring and returns without waiting. The brushes were
                // already fetched on the calling thread.
                list.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var item in list.Items.Cast<ListBoxItem>())
                        item.Foreground = item.Content.Equals(toSelect) ? britetecSetupGreen : britetecSetupTextColor;
                }));
            }
            else
            {
                foreach (var item in list.Items.Cast<ListBoxItem>())
                    item.Foreground = item.Content.Equals(toSelect) ? britetecSetupGreen : britetecSetupTextColor;
            }
        }

        /// <summary>
        /// Rebuilds the pinpad list each time the tab at index 4 becomes selected.
        /// </summary>
        private void tcTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tcTabs.SelectedIndex != 4) return;
            // SelectionChanged bubbles up from selectors nested inside the tabs, so only the
            // TabControl's own event is handled here.
            if (e.Source.GetType() != typeof(TabControl)) return;

            if (!stpPinPads.CheckAccess())
                stpPinPads.Dispatcher.Invoke(new Action(() => stpPinPads.Items.Clear()));
            else
                stpPinPads.Items.Clear();

            // Enumerates the present devices from the hardware layer on every visit. The result
            // also backs LoadDeviceControl's name lookup.
            _presentDevices = BritetecHal.PresentDevices("Devices");
            foreach (var device in _presentDevices)
            {
                var listItem = new ListBoxItem { Content = device.DeviceName };
                // The hand cursor is set while hovering. OverrideCursor is application-wide, so
                // MouseLeave has to clear it.
                listItem.MouseEnter += (o, args) => Mouse.OverrideCursor = Cursors.Hand;
                listItem.MouseLeave += (o, args) => Mouse.OverrideCursor = null;

                // Only devices whose capabilities text contains "pinpad", in any letter case, are
                // listed. The others stay only in _presentDevices.
                if (device.DeviceCapabilities.ToLower().Contains("pinpad"))
                {
                    if (!stpPinPads.CheckAccess())
                        stpPinPads.Dispatcher.Invoke(new Action(() => stpPinPads.Items.Add(listItem)));
                    else
                        stpPinPads.Items.Add(listItem);
                }
            }

            // Passing true reloads the stored pinpad's control once the list has been rebuilt.
            SetSelectedDevices(true);
        }

        /// <summary>
        /// Shows a pinpad's control in gDevices. A first visit loads the device through
        /// BritetecHal.LoadAssembly and caches its user control. Later visits reuse the cached
        /// control and call UpdateSelectedDeviceState on it first.
        /// </summary>
        private void LoadDeviceControl(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName)) return;
            // Stored aliases are mapped to list names first, so cache keys and _presentDevices
            // lookups use one spelling.
            if (deviceName.ToLower().Equals("magtekipad")) deviceName = "MagTek IPad";
            if (deviceName.ToLower().Equals("verifone")) deviceName = "VeriFone PINpad 1000SE";

            if (!_loadedDeviceControls.ContainsKey(deviceName))
            {
                // A name missing from the last enumeration leaves gDevices unchanged and caches
                // nothing.
                var deviceInfo = _presentDevices.FirstOrDefault(pd => pd.DeviceName.Equals(deviceName));
                if (deviceInfo == null) return;

                var theDevice = BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, deviceInfo.FileName, deviceInfo.DeviceType);
                // DisposeDevice is broadcast after the new device is loaded and before its control
                // is shown.
                MessageBus.Send(new DisposeDevice());

                if (!gDevices.CheckAccess())
                    gDevices.Dispatcher.Invoke(new Action(() => { gDevices.Content = theDevice.GetUserControl(); }));
                else
                    gDevices.Content = theDevice.GetUserControl();

                // Caches the instance taken from gDevices.Content, so the same control object is
                // reused later.
                _loadedDeviceControls.Add(deviceName, (UserControl)gDevices.Content);
            }
            else
            {
                var deviceControl = _loadedDeviceControls[deviceName];
                ((IDeviceControl)deviceControl).UpdateSelectedDeviceState();
                gDevices.Content = deviceControl;
            }

            // Examples: nothing picked since saving (-1) with saved ScreenNumber 0 gives false,
            // and a picked index 0 gives false. A picked index 2 gives true whatever was saved,
            // and -1 with saved ScreenNumber 1 gives true.
            if (gDevices.Content is Mt30SControl mt30SControl)
                mt30SControl.DupCheckControlIsEnabled = _selectedButNotSavedScreenNumber != 0 &&
                    (_selectedButNotSavedScreenNumber != -1 || _easyIntegrator.ConfigFields.ScreenNumber != 0);
        }

        /// <summary>
        /// Saves only if the rapid-connect processor has a computer ID and the OID and token pair
        /// passes ValidateEmergepayCredentials. The dialog closes only when the device settings
        /// were saved.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (cbProcessor.Text.Equals(_easyIntegrator.ConfigFields.PROCESSOR_RAPID_CONNECT) && string.IsNullOrWhiteSpace(_computerId))
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Please enter LocationID and click the Register button." });
            }
            else if (!ValidateEmergepayCredentials())
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Invalid OID or AuthToken" });
            }
            else
            {
                Save(true);
                // Install checks run on the UI thread before the close, waiting for each process
                // in turn.
                if (_deviceSaved && cbVerifyInstall.IsChecked.Value) VerifyInstall();
                if (_deviceSaved)
                {
                    DialogResult = true;
                    Close();
                }
            }
        }

        /// <summary>
        /// Copies the controls into ConfigFields and CommunicationFields, and writes the sentinel,
        /// processor, verify-install and ACH attributes into the XML. Then the processor panel
        /// saves, and the device control saves too when saveDevice is true. The location and
        /// registration buttons pass false, so the device settings are left alone.
        /// </summary>
        private void Save(bool saveDevice)
        {
            _easyIntegrator.ConfigFields.UseFees = cbUseFees.IsChecked.Value;
            _easyIntegrator.ConfigFields.UseTips = cbUseTips.IsChecked.Value;
            _easyIntegrator.ConfigFields.AllowModifyTip = cbAllowModifyTip.IsChecked.Value;
            _easyIntegrator.ConfigFields.UseLevel2 = cbUseLevelTwo.IsChecked.Value;
            _easyIntegrator.ConfigFields.UseUserPath = cbUserDefinedPath.IsChecked.Value;
            _easyIntegrator.ConfigFields.UserPath = tbUserDefinedPath.Text;
            // Reverse of the constructor mapping: exactly one flag is true for index 0, 1 or 2,
            // and none for -1.
            _easyIntegrator.ConfigFields.DisplayResultScreen = cbResultsSettings.SelectedIndex == 1;
            _easyIntegrator.ConfigFields.DisplayNoResult = cbResultsSettings.SelectedIndex == 0;
            _easyIntegrator.ConfigFields.DisplayResultScreenOnError = cbResultsSettings.SelectedIndex == 2;
            _easyIntegrator.ConfigFields.UseCardNickname = cbUseCardNickName.IsChecked.Value;
            _easyIntegrator.CommunicationFields.ReportingEndpoint = (eReportingEndpoint)cbReportingEndpoint.SelectedItem;
            _easyIntegrator.CommunicationFields.InTestMode = cbTestMode.IsChecked.Value;
            _easyIntegrator.CommunicationFields.GiftServer = tbMerchantNumber.Text;
            _easyIntegrator.CommunicationFields.GiftServerPassword = tbPassword.Password;
            _easyIntegrator.CommunicationFields.GiftTestPrimaryURL = tbTestPrimaryUrl.Text;
            _easyIntegrator.CommunicationFields.GiftTestSecondaryURL = tbTestSecondaryUrl.Text;
            _easyIntegrator.CommunicationFields.LegacyGiftToggle = cbLegacyGift.IsChecked.Value;
            // Outside test mode the serverless URL box is not written back.
            if (_easyIntegrator.CommunicationFields.InTestMode)
                _easyIntegrator.CommunicationFields.TestServerlessGiftUrl = tbServerlessGiftUrl.Text;
            _easyIntegrator.CommunicationFields.ServerlessGiftAuthToken = HardwareLibrary.Hatzfana.hatzfen(pbAuthToken.Password);
            _easyIntegrator.ConfigFields.ProcessAfterSwipe = cbProcessAfterSwipe.IsChecked.Value;
            _easyIntegrator.ConfigFields.PromptLast4Digits = cbPromptForLastFour.IsChecked.Value;
            _easyIntegrator.ConfigFields.CardAlert = cbImprintCardAlert.IsChecked.Value;
            _easyIntegrator.ConfigFields.UseCreditDebit = cbCreditDebitRequest.IsChecked.Value;
            _easyIntegrator.ConfigFields.AvsUnchecked = cbDefaultAvsCvvUnchecked.IsChecked.Value;
            _easyIntegrator.ConfigFields.ShowVirtualKeyboard = cbKeyboardSetting.SelectedIndex;
            _easyIntegrator.ConfigFields.Processor = cbProcessor.Text;
            _easyIntegrator.ConfigFields.ScreenNumber = cbScreenSetting.SelectedIndex;
            // The picked screen is now saved, so LoadDeviceControl goes back to reading
            // ScreenNumber.
            _selectedButNotSavedScreenNumber = -1;
            _easyIntegrator.ConfigFields.BillingNameRequired = cbBillingNameRequired.IsChecked.Value;
            _easyIntegrator.ConfigFields.AddressRequired = cbAddressRequired.IsChecked.Value;
            _easyIntegrator.ConfigFields.ZipcodeRequired = cbZipRequired.IsChecked.Value;
            _easyIntegrator.ConfigFields.CvvRequired = cbCvvRequired.IsChecked.Value;
            _easyIntegrator.ConfigFields.DisableVoiceAuth = cbDisableVoiceAuth.IsChecked.Value;
            // A missing keyboard selection (-1) is stored as 0.
            _easyIntegrator.ConfigFields.ShowVirtualKeyboard = cbKeyboardSetting.SelectedIndex == -1 ? 0 : cbKeyboardSetting.SelectedIndex;

            _sentinels.SetAttribute("T1End", string.IsNullOrWhiteSpace(tbTrack1End.Text) ? Swipe.T1_END : tbTrack1End.Text);
            _sentinels.SetAttribute("T1Start", string.IsNullOrWhiteSpace(tbTrack1Start.Text) ? Swipe.T1_START : tbTrack1Start.Text);
            _sentinels.SetAttribute("T2Start", string.IsNullOrWhiteSpace(tbTrack2Start.Text) ? Swipe.T2_START : tbTrack2Start.Text);
            _sentinels.SetAttribute("T2End", string.IsNullOrWhiteSpace(tbTrack2End.Text) ? Swipe.T2_END : tbTrack2End.Text);

            _parameters.SetAttribute("Processor", cbProcessor.Text);
            _parameters.SetAttribute("VerifyInstall", cbVerifyInstall.IsChecked.Value.ToString());
            // Both setParameters calls run after Processor and VerifyInstall are written to
            // _parameters, but before the ACH attributes below.
            _easyIntegrator.CommunicationFields.setParameters(_parameters);
            _easyIntegrator.ConfigFields.setParameters(_parameters);

            // Saves the combo's items joined with ':', the form PopulateAchInformation splits. An
            // empty combo saves an empty string.
            var achFormats = string.Join(":", cbDefaultAchFormat.Items.Cast<string>());
            _parameters.SetAttribute("ACHFormats", achFormats);
            _parameters.SetAttribute("DefaultACHFormat", cbDefaultAchFormat.Text);
            // ToString on the nullable gives "True" or "False", or an empty string when the value
            // is null.
            _parameters.SetAttribute("UseACHFormat", cbUseAchPaymentFormat.IsChecked.ToString());

            // The first child of gProcessorDetails, if any, is taken as the processor panel and
            // asked to save its own settings.
            var processorControl = gProcessorDetails.Children.Cast<IProcessorControl>().FirstOrDefault();
            if (processorControl != null) processorControl.SaveSettings();

            if (saveDevice) SaveDeviceSettings();
        }

        /// <summary>
        /// Sets _deviceSaved from the shown device control's Save result, and an empty gDevices or
        /// a Grid counts as saved. If the content is not an IDeviceControl or Save throws, a log
        /// message is sent and _deviceSaved keeps its previous value.
        /// </summary>
        private void SaveDeviceSettings()
        {
            if (gDevices.Content != null && gDevices.Content.GetType() != typeof(Grid))
            {
                try
                {
                    _deviceSaved = ((IDeviceControl)gDevices.Content).Save();
                }
                catch (Exception)
                {
                    MessageBus.Send(new LogMessage { Text = "Unable to save device settings, device control not found." });
                }
            }
            else
            {
                _deviceSaved = true;
            }
        }

        /// <summary>
        /// Runs each install verification program that exists on disk, hidden and without the
        /// shell, and waits for it to exit before starting the next. Missing files are skipped.
        /// </summary>
        private void VerifyInstall()
        {
            foreach (var startInfo in _easyIntegrator.InstallVerificationProcesses)
            {
                if (!File.Exists(startInfo.FileName)) continue;

                var process = new Process { StartInfo = startInfo };
                // These settings change the ProcessStartInfo object from the integrator's list
                // itself, because StartInfo holds that same reference.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.WaitForExit();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Builds a new reader control from the clicked item's text and the IDTech element on every
        /// click. Unlike pinpad controls, these are not cached.
        /// </summary>
        private void IdTechClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            gDevices.Content = new WedgeSwiperControl(_easyIntegrator, ((ListBoxItem)sender).Content.ToString(), _idTechReader);
        }

        /// <summary>
        /// Same as the IDTech handler but with the MagTek element. A new control is built on each
        /// click.
        /// </summary>
        private void MagtekClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            gDevices.Content = new WedgeSwiperControl(_easyIntegrator, ((ListBoxItem)sender).Content.ToString(), _magTekReader);
        }

        /// <summary>
        /// Before panels are switched, a dirty panel prompts to save. The question dialog runs on
        /// its own STA thread inside a thread-scoped container scope, and Join blocks the UI thread
        /// until it is answered.
        /// </summary>
        private void CbProcessor_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var processorControl = gProcessorDetails.Children.Count > 0
                ? gProcessorDetails.Children.Cast<IProcessorControl>().FirstOrDefault()
                : null;

            if (processorControl != null && processorControl.IsDirty)
            {
                var result = false;
                // result is written by the worker and read after Join, which makes the write
                // visible to this thread.
                var questionThread = new Thread(() =>
                {
                    using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                    {
                        var question = IOC.Kernel.Container.GetInstance<IBritetecQuestion>();
                        question.SetParams("Do you want to save your changes?", "Save Changes?", System.Windows.Forms.MessageBoxIcon.Question, false);
                        question.ShowDialog();
                        result = question.DialogResult.Value;
                    }
                });
                questionThread.SetApartmentState(ApartmentState.STA);
                questionThread.Start();
                questionThread.Join();

                if (result) processorControl.SaveSettings();
            }

            // The old panel is dropped whether or not it was saved.
            gProcessorDetails.Children.Clear();
            if (cbProcessor.SelectedIndex < 0) return;

            // The combo shows Processors keys, and the value picks the panel. A value matching no
            // case leaves gProcessorDetails empty and the other controls as they were.
            var processor = _easyIntegrator.ConfigFields.Processors[cbProcessor.SelectedItem.ToString()];
            switch (processor)
            {
                case "Local Server":
                    gProcessorDetails.Children.Add(new LocalServerControl(_easyIntegrator));
                    gbLegacyGiftCards.IsEnabled = false;
                    btnGetLocationId.Visibility = Visibility.Visible;
                    gbAchPayments.Visibility = Visibility.Collapsed;
                    cbUseFees.Visibility = Visibility.Visible;
                    cbTestMode.Visibility = Visibility.Hidden;
                    break;
                case "MivoNo.net":
                    gbLegacyGiftCards.IsEnabled = true;
                    btnGetLocationId.Visibility = Visibility.Visible;
                    cbUseFees.Visibility = Visibility.Hidden;
                    gbAchPayments.Visibility = Visibility.Visible;
                    cbTestMode.Visibility = Visibility.Visible;
                    // This panel receives OnUsingEmergePay so its checkbox can switch between
                    // manual location ID entry and the lookup button.
                    gProcessorDetails.Children.Add(new MivoNoNetControl(_easyIntegrator, OnUsingEmergePay));
                    break;
                case "MivoNoGateway":
                    gProcessorDetails.Children.Add(new MivoNoGatewayControl(_easyIntegrator));
                    // This processor always allows manual location ID entry, focuses the box and
                    // hides the lookup button.
                    tbLocationId.IsEnabled = true;
                    gbLegacyGiftCards.IsEnabled = true;
                    tbLocationId.Focus();
                    btnGetLocationId.Visibility = Visibility.Hidden;
                    cbTestMode.Visibility = Visibility.Visible;
                    gbAchPayments.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Saves without the device, asks the integrator for a location ID, shows the company
        /// details, then fetches a computer ID and saves again so both IDs are stored. A blank ID
        /// puts an error text into the location box and stops. Exceptions are only logged.
        /// </summary>
        private void btnGetLocationId_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Save(false);
                var locationId = _easyIntegrator.GetLocationId(true);
                if (string.IsNullOrWhiteSpace(locationId))
                {
                    tbLocationId.Text = "SourceKey not found in CSP or Comm error.  ";
                    return;
                }

                tbLocationId.Text = locationId;
                var closingTime = _easyIntegrator.CompanyClosingTime;
                // A null closing time leaves that part blank. Otherwise it shows in local 12-hour
                // form, such as 06:30 PM.
                lblCompanyInformation.Content = string.Concat(new[]
                {
                    _easyIntegrator.CompanyLocation, " ",
                    _easyIntegrator.CompanyAddress1, " ",
                    _easyIntegrator.CompanyAddress2, " ",
                    _easyIntegrator.CompanyCity, " ",
                    _easyIntegrator.CompanyState, " ",
                    _easyIntegrator.CompanyZip, " Closing Time: ",
                    closingTime?.ToLocalTime().ToString("hh:mm tt")
                });

                var computerId = _easyIntegrator.GetComputerId(locationId);
                _easyIntegrator.ConfigFields.LocationId = locationId;
                _easyIntegrator.ConfigFields.ComputerId = computerId;
                Save(false);
            }
            catch (Exception ex)
            {
                _easyIntegrator.Log.log(string.Format("Exception in DlgSetup.btnGetLocationID_Click : {0}", ex.Message), Verbosity.Info);
            }
        }

        /// <summary>
        /// A null computer means registration failed. On success the ID goes into _computerId,
        /// which btnSave_Click checks, and is passed with the current location box text to
        /// SetComputerId.
        /// </summary>
        private void SetComputerResult(HardwareLibrary.Computer computer)
        {
            if (computer == null)
            {
                tbRegisterStatus.Text = "Unable to register; Check LocationID and try again.";
            }
            else
            {
                tbRegisterStatus.Text = string.Format("Success. ComputerID: {0}", computer.ComputerId);
                _computerId = computer.ComputerId;
                _easyIntegrator.SetComputerId(computer.ComputerId, tbLocationId.Text);
            }
        }

        /// <summary>
        /// Saves without the device, then tests or registers according to the processor. Paths that
        /// do not return early end by starting the VTS update thread. Exceptions are logged and
        /// shown in the status box.
        /// </summary>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tbRegisterStatus.Text = "";
                Save(false);

                // MivoNo.net without Emergepay only tests the account. With Emergepay, or with
                // Rapid Connect, the computer is registered by location ID, and that path returns
                // before the VTS update starts.
                if (cbProcessor.Text.Equals(_easyIntegrator.ConfigFields.PROCESSOR_MIVONO_NET) && !_easyIntegrator.ConfigFields.UseEmergepayForManualTransactions)
                {
                    _easyIntegrator.Customer.setConnectionParams(_easyIntegrator.CommunicationFields);
                    tbRegisterStatus.Text = _easyIntegrator.Customer.TestAccount(false) ? "Success" : "Failed";
                }
                else
                {
                    // && binds tighter than ||, so this reads as: rapid connect, or
                    // PROCESSOR_MIVONO_NET with UseEmergepayForManualTransactions.
                    if (cbProcessor.Text.Equals(_easyIntegrator.ConfigFields.PROCESSOR_RAPID_CONNECT) ||
                        cbProcessor.Text.Equals(_easyIntegrator.ConfigFields.PROCESSOR_MIVONO_NET) && _easyIntegrator.ConfigFields.UseEmergepayForManualTransactions)
                    {
                        var locationId = tbLocationId.Text;
                        var computer = HardwareLibrary.VtsUpdate.RegisterComputer(locationId, _easyIntegrator.CommunicationFields.ReportingEndpoint);
                        SetComputerResult(computer);
                        // SetLocationId runs even when registration failed. The log grabber config
                        // is written only for a non-null computer.
                        _easyIntegrator.SetLocationId(locationId);
                        if (computer != null)
                            _easyIntegrator.CreateLogGrabberConfig(locationId, computer.ComputerId, StaticMethods.IsTest(_easyIntegrator.CommunicationFields.ReportingEndpoint));
                        lblCompanyInformation.Content = _easyIntegrator.CompanyName + " - " + _easyIntegrator.CompanyLocation;
                        return;
                    }

                    if (cbProcessor.Text.Equals(_easyIntegrator.ConfigFields.PROCESSOR_LOCAL_SERVER))
                    {
                        var message = "";
                        // Register fills message by ref, but the failure text below is built from
                        // the connection fields and ResultsFields instead.
                        var registered = _easyIntegrator.CertificateFields.Register(ref message);
                        if (registered)
                        {
                            tbRegisterStatus.Text = "Success";
                        }
                        else
                        {
                            tbRegisterStatus.Text = "Failed connecting to " + _easyIntegrator.CommunicationFields.MachineNameIP + ":" +
                                                    _easyIntegrator.CommunicationFields.Port.ToString() + ". Error: " +
                                                    _easyIntegrator.ResultsFields.ResultMessage + ".";
                            MessageBus.Send(new ShowExceptionMessage { Message = tbRegisterStatus.Text });
                        }
                    }
                }

                // Runs as a background thread, so it does not keep the process alive and the click
                // handler returns at once.
                new Thread(() => HardwareLibrary.VtsUpdate.updateVts(_easyIntegrator)) { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
                _easyIntegrator.Log.log(string.Format("Exception in DlgSetup.btnRegister_Click : {0}", ex.Message), Verbosity.Info);
                tbRegisterStatus.Text = "Failed: " + ex.Message;
            }
        }

        /// <summary>
        /// The box takes SelectedPath whichever button closed the dialog. Because it starts from
        /// the current text, a cancel leaves the path as it was.
        /// </summary>
        private void btnUserDefinedPath_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowser = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = tbUserDefinedPath.Text,
                RootFolder = Environment.SpecialFolder.MyComputer
            };
            folderBrowser.ShowDialog();
            tbUserDefinedPath.Text = folderBrowser.SelectedPath;
        }

        /// <summary>
        /// The path box and browse button are enabled only while the user-path option is checked.
        /// </summary>
        private void CbUserDefinedPath_OnChecked(object sender, RoutedEventArgs e)
        {
            btnUserDefinedPath.IsEnabled = tbUserDefinedPath.IsEnabled = true;
        }

        private void CbUserDefinedPath_OnUnchecked(object sender, RoutedEventArgs e)
        {
            btnUserDefinedPath.IsEnabled = tbUserDefinedPath.IsEnabled = false;
        }

        /// <summary>
        /// The format list and default combo are enabled only while the ACH format option is
        /// checked.
        /// </summary>
        private void CbUseAchPaymentFormat_OnChecked(object sender, RoutedEventArgs e)
        {
            lbAchFormats.IsEnabled = cbDefaultAchFormat.IsEnabled = true;
        }

        private void CbUseAchPaymentFormat_OnUnchecked(object sender, RoutedEventArgs e)
        {
            lbAchFormats.IsEnabled = cbDefaultAchFormat.IsEnabled = false;
        }

        /// <summary>
        /// Rebuilds the default-format choices from the current list selection, and Save later
        /// joins these into ACHFormats.
        /// </summary>
        private void lbAchFormats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbDefaultAchFormat.Items.Clear();
            foreach (ListBoxItem item in lbAchFormats.SelectedItems)
                cbDefaultAchFormat.Items.Add(item.Content);
        }

        /// <summary>
        /// Fetches a whole configuration by key, replaces DocParams with it and closes with true. A
        /// blank answer keeps the dialog open. Any exception is shown and closes the dialog with
        /// false. The cursor is reset in finally in every case.
        /// </summary>
        private void btnDownloadSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tbConfigKey.Text))
                {
                    MessageBus.Send(new ShowAlertMessage { Message = "Enter Configuration Key." });
                    return;
                }

                Cursor = Cursors.Wait;
                var configServer = new HardwareLibrary.mivoNoConfig.BRITETECConfigServer();
                // The client is described as the machine name plus the library version.
                var clientDescription = Environment.MachineName + " / DLL " + HardwareLibrary.EIVersion.GetVersion(true);
                var configuration = configServer.getConfiguration(tbConfigKey.Text, "BRITETEC-EI", clientDescription);

                if (string.IsNullOrWhiteSpace(configuration))
                {
                    MessageBus.Send(new ShowAlertMessage { Message = "Invalid Configuration Key" });
                    tbConfigKey.Focus();
                }
                else
                {
                    // This replaces the whole document, so the XML elements held by this dialog
                    // belong to the old one. The dialog closes straight after.
                    _easyIntegrator.DocParams = StaticMethods.BuildParamsDocument(configuration);
                    MessageBus.Send(new ShowAlertMessage { Message = "Success" });
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBus.Send(new ShowException { Exception = ex });
                DialogResult = false;
                Close();
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void Setup_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging with the left button anywhere on the window moves it.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void StpPinPads_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (ListBoxItem)stpPinPads.SelectedItem;
            // A null selection, as after the list is cleared, is ignored.
            if (selectedItem == null) return;

            LoadDeviceControl(selectedItem.Content.ToString());
            // Highlighting follows the stored SelectedDevice values, not the click, so the clicked
            // item turns green only once the stored value changes.
            SetSelectedDevices(false);
        }

        /// <summary>
        /// User-made checks must pass the password dialog; if it returns false, the box is
        /// unchecked again. IsTestModeSecurity is true while the prompt is open and is set back to
        /// false only once the check is accepted.
        /// </summary>
        private void CbTestMode_OnChecked(object sender, RoutedEventArgs e)
        {
            _easyIntegrator.IsTestModeSecurity = true;
            if (!_ignoreTestModeSecurity)
            {
                using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                using (var enterPassword = IOC.Kernel.Container.GetInstance<IEnterPassword>())
                {
                    if (!enterPassword.ShowDialog().Value)
                    {
                        cbTestMode.IsChecked = false;
                        return;
                    }
                }
            }

            _easyIntegrator.IsTestModeSecurity = false;
            lblTestSecondaryUrl.Visibility = Visibility.Visible;
            lblTestPrimaryUrl.Visibility = Visibility.Visible;
            tbTestSecondaryUrl.Visibility = Visibility.Visible;
            tbTestPrimaryUrl.Visibility = Visibility.Visible;
            // Test mode shows the test serverless URL, and Unchecked swaps the production one back
            // in.
            tbServerlessGiftUrl.Text = _easyIntegrator.CommunicationFields.TestServerlessGiftUrl;
        }

        private void CbTestMode_OnUnchecked(object sender, RoutedEventArgs e)
        {
            lblTestSecondaryUrl.Visibility = Visibility.Hidden;
            lblTestPrimaryUrl.Visibility = Visibility.Hidden;
            tbTestSecondaryUrl.Visibility = Visibility.Hidden;
            tbTestPrimaryUrl.Visibility = Visibility.Hidden;
            tbServerlessGiftUrl.Text = _easyIntegrator.CommunicationFields.ProdServerlessGiftUrl;
        }

        /// <summary>
        /// Turning tips off also clears and disables the modify-tip option.
        /// </summary>
        private void CbUsetips_OnUnchecked(object sender, RoutedEventArgs e)
        {
            cbAllowModifyTip.IsEnabled = false;
            cbAllowModifyTip.IsChecked = false;
        }

        private void CbUseTips_OnChecked(object sender, RoutedEventArgs e)
        {
            cbAllowModifyTip.IsEnabled = true;
        }

        /// <summary>
        /// Unregisters from the bus, shuts down this window's dispatcher, then announces the close.
        /// </summary>
        public void Dispose()
        {
            MessageBus.UnRegister(this);
            Dispatcher.InvokeShutdown();
            MessageBus.Send(new BritetecWindowClosed());
        }

        /// <summary>
        /// Saves everything including the device, then sends a gift balance request with account
        /// data "0". Only the reply "Invalid Card Number" counts as success, since it shows the
        /// server answered.
        /// </summary>
        private void btnTestGiftConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Save(true);
                tbTestGiftConnectionResults.Text = "Connecting...";
                _easyIntegrator.TransFields.TransType = "GiftBalance";
                _easyIntegrator.TransFields.AccountData = "0";
                _easyIntegrator.ProcessGift();
                _easyIntegrator.GetXmlRequest(_easyIntegrator.TransFields.TransType);
                tbTestGiftConnectionResults.Text = _easyIntegrator.ResultsFields.ResultMessage == "Invalid Card Number"
                    ? "Connected successfully"
                    : "Failure Connecting";
            }
            catch (Exception)
            {
                tbTestGiftConnectionResults.Text = "Failure Connecting.";
            }
        }

        private void cbScreenSetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remembers an unsaved screen choice for the duplicate-check rule in
            // LoadDeviceControl.
            _selectedButNotSavedScreenNumber = cbScreenSetting.SelectedIndex;
        }

        /// <summary>
        /// Checks only run when the MivoNo.net control is shown and either OID or token is filled
        /// in. The token must parse as a JWT whose "oid" claim equals the OID text. Any parse
        /// failure or missing claim throws, and that is reported as invalid.
        /// </summary>
        private bool ValidateEmergepayCredentials()
        {
            var processorControl = gProcessorDetails.Children.Cast<IProcessorControl>().FirstOrDefault();
            if (processorControl != null && processorControl.GetType() == typeof(MivoNoNetControl))
            {
                var netControl = (MivoNoNetControl)processorControl;
                if (!string.IsNullOrEmpty(netControl.tbOid.Text) || !string.IsNullOrEmpty(netControl.pbAuthToken.Password))
                {
                    try
                    {
                        var token = new JwtSecurityTokenHandler().ReadToken(netControl.pbAuthToken.Password) as JwtSecurityToken;
                        var oid = netControl.tbOid.Text;
                        // Example: a token oid of "abc" with an OID box of "abc" passes, but "abc"
                        // against "ABC" fails, because string != is ordinal and case-sensitive.
                        var tokenOid = token.Claims.FirstOrDefault(claim => claim.Type == "oid").Value;

                        if (string.IsNullOrEmpty(oid) || string.IsNullOrEmpty(tokenOid)) return false;
                        if (oid != tokenOid) return false;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void CbDisableVoiceAuth_CheckedStateChanged(object sender, RoutedEventArgs e)
        {
            // Keeps the static flag in step with the checkbox as it changes.
            StaticMethods.DisableVoiceAuthIsChecked = cbDisableVoiceAuth.IsChecked.Value;
        }
    }
}
