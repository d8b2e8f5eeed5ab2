/*
 * Settings panel for a TransLink pinpad. On construction it reads the Pinpads section of the
 * integrator's DocParams XML, fills the pinpad-type list from the pinpad manager, and fills the
 * IP-device list for the current location and computer. Selection handlers keep the controls
 * consistent, and the select-device checkbox writes SelectedDevice straight into the XML after a
 * security check. Save sends the chosen device for this computer through IIpDeviceRequests and
 * writes the pinpad name and signature flag into the TransLink element. The _ignore flag is shared
 * state that mutes the checkbox handlers whenever code, not the user, sets IsChecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ZalraVex.Interface;
using BritetecHAL;
using HardwareLibrary;
using HardwareLibrary.Interfaces;
using Messaging;
using Messaging.Messages;

namespace RentaLia {
  /// <summary>
  /// Interaction logic for TransLinkControl.xaml
  /// </summary>
  public partial class TransLinkControl : UserControl, ITransLinkControl {

    private const string DeviceName = "TransLink";
    private const string RequestSignature = "RequestSignature";
    /// <summary>
    /// Starts true so that setting cbSelectDevice.IsChecked in the constructor does not run the
    /// Checked handler and rewrite SelectedDevice; the constructor clears it once the controls are
    /// loaded.
    /// </summary>
    private bool _ignore = true;
    private readonly IEasyIntegrator _easyIntegrator;
    private readonly IIpDeviceRequests _ipDeviceRequests;
    private readonly ITransLinkPinpadManager _pinpadManager;
    private readonly XmlElement _pinpads;
    private readonly XmlElement _elem;
    /// <summary>
    /// Set by GetDevices and passed by Save when assigning the chosen device; it stays null when no
    /// computer id was found.
    /// </summary>
    private string _currentComputerId = null;

    public TransLinkControl(IEasyIntegrator ei, IIpDeviceRequests ipDeviceRequests, ITransLinkPinpadManager pinpadManager) {
      _easyIntegrator = ei;
      _ipDeviceRequests = ipDeviceRequests;
      _pinpadManager = pinpadManager;

      InitializeComponent();

      XmlElement devices = _easyIntegrator.DocParams.DocumentElement.GetElement("Devices");
      _pinpads = devices.GetElement("Pinpads");
      cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
      _elem = _pinpads.GetElement(DeviceName);
      if (_elem != null) {
        string requestSignature = _elem.GetAttribute(RequestSignature);
        // An empty or whitespace attribute counts as checked; otherwise the text is parsed,
        // matching the "True"/"False" form that Save writes.
        cbRequestSignature.IsChecked = string.IsNullOrWhiteSpace(requestSignature) || bool.Parse(requestSignature);
      } else {
        // GetPinpadTypes and Save read and write attributes on _elem, so it is fetched again with
        // the extra true argument instead of being left null.
        _elem = _pinpads.GetElement(DeviceName, true);
      }

      _ignore = false;

      GetPinpadTypes();
      GetDevices();
    }

    private void GetPinpadTypes() {
      IEnumerable<TransLinkPinpadInfo> availablePinpads = _pinpadManager.GetAvailablePinpads();
      TransLinkPinpadInfo[] infos = availablePinpads as TransLinkPinpadInfo[] ?? availablePinpads.ToArray();
      cbPinpadType.ItemsSource = infos;
      // The saved pinpad name picks the list entry; if it is blank or no longer offered, the first
      // available pinpad is chosen, and with an empty list nothing is selected and the box is
      // disabled.
      string currentPinpad = _elem.GetAttribute("Pinpad");
      TransLinkPinpadInfo pinpad = infos.FirstOrDefault(x => x.Name == currentPinpad);
      cbPinpadType.SelectedItem = pinpad ?? infos.FirstOrDefault();
      cbPinpadType.IsEnabled = cbPinpadType.SelectedItem != null;
    }


    private void GetDevices() {
      // A computer id is looked up only once a location id exists; a missing value at either step
      // reports an error through the MessageBus and disables the device list.
      string locationId = _easyIntegrator.GetLocationId(false);
      if (locationId != null) {
        string computerId = _easyIntegrator.GetComputerId(locationId);
        if (computerId != null) {
          _currentComputerId = computerId;
          var ipDevices = _ipDeviceRequests.GetIpDevicesForLocation(locationId);
          var selectedDevice = _ipDeviceRequests.GetIpDeviceForComputer(computerId);

          var deviceList = ipDevices as ICollection<IpDevice> ?? ipDevices.ToList();
          if (deviceList.Any()) {
            cbDevice.ItemsSource = deviceList;
            // An ID equal to default(long), zero, is treated as no device assigned to this
            // computer, so the first device is preselected instead.
            if (selectedDevice != null && selectedDevice.ID != default(long)) {
              cbDevice.SelectedItem = deviceList.FirstOrDefault(x => x.ID == selectedDevice.ID);
            } else {
              // Picks the first entry.
              cbDevice.SelectedIndex = 0;
            }
          }
          cbDevice.IsEnabled = true;
        } else {
          _currentComputerId = null;
          MessageBus.Send(new ShowExceptionMessage() { Message = "Computer Id Required." });
          cbDevice.IsEnabled = false;
        }
      } else {
        MessageBus.Send(new ShowExceptionMessage() { Message = "Location Id Required." });
        cbDevice.IsEnabled = false;
      }
    }


    public bool Save() {
      // The device assignment goes to IIpDeviceRequests for _currentComputerId, while the pinpad
      // name and signature flag are only set as attributes on the TransLink element; the method
      // returns true in every case.
      if (cbDevice.SelectedItem != null) {
        var device = (IpDevice)cbDevice.SelectedItem;
        _ipDeviceRequests.SetDeviceForComputer(_currentComputerId, device.ID);
      }
      if (cbPinpadType.SelectedItem != null) {
        TransLinkPinpadInfo pinpadInfo = (TransLinkPinpadInfo)cbPinpadType.SelectedItem;
        _elem.SetAttribute("Pinpad", pinpadInfo.Name);
      }
      _elem.SetAttribute(RequestSignature, cbRequestSignature.IsChecked.Value.ToString());

      return true;
    }

    public void Dispose() {
      // The dispatcher belongs to the window hosting this panel, so it is left running.
    }

    private void cbSelectDevice_Checked(object sender, RoutedEventArgs e) {
      if (!_ignore) {
        UpdateSelectedDevice(DeviceName);
      }
    }

    private void cbSelectDevice_Unchecked(object sender, RoutedEventArgs e) {
      if (!_ignore) {
        UpdateSelectedDevice(string.Empty);
      }
    }

    private void UpdateSelectedDevice(string value) {
      if (!SecurityHelper.CheckSecurity(_easyIntegrator)) {
        // When the security check fails, the checkbox is flipped back with _ignore raised, so the
        // reverting change does not re-enter this method.
        _ignore = true;
        cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
        _ignore = false;
      } else {
        _pinpads.SetAttribute("SelectedDevice", value);
        // DeviceSelected tells other listeners that SelectedDevice changed in the XML.
        MessageBus.Send(new DeviceSelected());
      }
    }


    /// <summary>
    /// Resyncs the checkbox from the XML, for instance after another device took SelectedDevice,
    /// without triggering the Checked or Unchecked handlers.
    /// </summary>
    public void UpdateSelectedDeviceState() {
      _ignore = true;
      cbSelectDevice.IsChecked = _pinpads.GetAttribute("SelectedDevice").Equals(DeviceName);
      _ignore = false;
    }

    private void btnTest_Click(object sender, RoutedEventArgs e) {
      lblAvailable.Content = "";
      // The connection check is queued on the Dispatcher, so the click handler returns first; the
      // device type is loaded by assembly and type name and disposed after one CheckConnection.
      Dispatcher.BeginInvoke((Action) (() => {
        using (var transLinkDevice = BritetecHal.LoadAssembly<IIpDevice>(_easyIntegrator, "ZalraVex.TransLink.dll", "ZalraVex.TransLink.TransLinkDevice")) {
          var ipDevice = (IpDevice)cbDevice.SelectedItem;
          transLinkDevice.SetDeviceInformation(ipDevice);
          bool available = transLinkDevice.CheckConnection();
          lblAvailable.Content = available ? "Connected!" : "Could not connect.";
        }
      }));
    }

    private void CbDevice_OnSelected(object sender, RoutedEventArgs e) {
      btnTest.IsEnabled = cbDevice.SelectedItem != null;
    }

    private void CbPinpadType_OnSelected(object sender, SelectionChangedEventArgs e) {
      var pinpad = (TransLinkPinpadInfo) cbPinpadType.SelectedItem;
      // Hides and disables the signature option for pinpads that cannot capture signatures; the
      // box stays checked only if it was already checked and the new pinpad can sign, so switching
      // to a non-signing pinpad and back leaves it unchecked.
      cbRequestSignature.IsEnabled = pinpad.SignatureCapabable;
      cbRequestSignature.Visibility = pinpad.SignatureCapabable ? Visibility.Visible : Visibility.Hidden;
      cbRequestSignature.IsChecked = cbRequestSignature.IsChecked == true && pinpad.SignatureCapabable;
    }
  }
}
