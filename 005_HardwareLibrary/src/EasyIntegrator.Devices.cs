using System;
using System.Linq;
using BritetecHAL;
using Messaging;
using RentaLia.Interfaces;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;
using ThreadGuard = RentaLia.Interfaces.Utilities.ThreadGuard;

namespace HardwareLibrary
{
    // The POS commands of the setup, the card device and the account: the Setup window, the
    // device chosen in the setup loaded through BritetecHAL, and the device commands passed on
    // to it.
    public partial class EasyIntegrator
    {
        private const string DEVICES = "Devices";
        private const string PINPADS = "Pinpads";
        private const string SELECTED_DEVICE = "SelectedDevice";
        private const string DEVICES_FOLDER = "Devices";
        private const string UNABLE_TO_LOAD_DEVICE = "Unable to load device.";

        /// <summary>The setup's Pinpads element TheDevice was loaded from; a change loads the driver again.</summary>
        private string _devicePinpads;

        #region Setup

        /// <summary>
        /// Opens the Setup window (ISetup) on the setup just taken. Saved (or replaced by Download
        /// Settings), the reply is the setup the window leaves, which the POS keeps and sends with
        /// its requests; cancelled, the setup as sent.
        /// </summary>
        public string Setup(string xml)
        {
            var saved = false;
            ThreadGuard.RunSta(() =>
            {
                // The scope disposes the window when it ends.
                using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                    saved = IOC.Kernel.Container.GetInstance<ISetup>().ShowDialog() == true;
            });
            return saved ? DocParams.OuterXml : xml;
        }

        /// <summary>
        /// The POS sends the devices part of the setup: a Devices document, or a setup holding a
        /// Devices element. It becomes the setup's Devices element, the pad it selects is loaded,
        /// and the reply is the setup now held.
        /// </summary>
        public string SetDevices(string xml)
        {
            var sent = StaticMethods.BuildParamsDocument(xml);
            if (sent.DocumentElement.Name == DEVICES)
            {
                var setup = StaticMethods.BuildParamsDocument(null);
                setup.DocumentElement.AppendChild(setup.ImportNode(sent.DocumentElement, true));
                sent = setup;
            }
            DocParams = sent;
            PrepareDevice();
            return DocParams.OuterXml;
        }

        #endregion

        #region Device

        /// <summary>
        /// Loads the driver of the pad the setup's Devices/Pinpads element selects, as the Setup
        /// window does: the device list of the Devices folder (BritetecHAL) gives its file and the
        /// LoadingType of its resources. The driver stays loaded while the Pinpads element stays
        /// the same; TheDevice is null when the pad is not present or does not load.
        /// </summary>
        public void PrepareDevice()
        {
            var pinpads = DocParams.DocumentElement.GetElement(DEVICES).GetElement(PINPADS);
            var deviceName = DeviceName(pinpads.GetField(SELECTED_DEVICE));
            TheSelectedPinPad = SelectedPinPadOf(deviceName);

            var settings = pinpads?.OuterXml ?? "";
            if (TheDevice != null && settings == _devicePinpads) return;
            DropDevice();
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                Log.log("EasyIntegrator.PrepareDevice: the setup selects no PIN pad", Verbosity.Info);
                return;
            }

            try
            {
                var deviceInfo = BritetecHal.PresentDevices(DEVICES_FOLDER).FirstOrDefault(d => d.DeviceName == deviceName);
                if (deviceInfo == null)
                {
                    Log.log("EasyIntegrator.PrepareDevice: " + deviceName + " is not in the Devices folder", Verbosity.Exceptions);
                    return;
                }
                TheDevice = BritetecHal.LoadAssembly<IDevice>(this, deviceInfo.FileName, deviceInfo.DeviceType);
                _devicePinpads = settings;
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.PrepareDevice : " + e.Message, Verbosity.Exceptions);
                TheDevice = null;
            }
        }

        /// <summary>
        /// Readies the devices of the card-entry screen for a card: the pad is loaded (see
        /// PrepareDevice) and its port opened. Card readers that type into the screen need nothing.
        /// </summary>
        public void PrepareDevices()
        {
            PrepareDevice();
            if (TheDevice == null) return;
            try
            {
                TheDevice.OpenPort();
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.PrepareDevices : " + e.Message, Verbosity.Exceptions);
            }
        }

        /// <summary>True when the selected pad's driver is loaded and the pad answers.</summary>
        public bool PinpadLoaded()
        {
            return OnDevice(device => device.IsActive() || device.CheckConnection());
        }

        /// <summary>Resets the pad; drivers that report the reset put it in ResultsFields.</summary>
        public void ResetPinpad()
        {
            OnDevice(device =>
            {
                device.ResetPinpad();
                return true;
            });
        }

        /// <summary>Ends what the loaded device is doing (a card request), leaving it loaded.</summary>
        public void ResetDevices()
        {
            TheDevice?.HardReset();
        }

        /// <summary>Takes the loaded device out of the transaction (RequestSignature is done with it).</summary>
        public void CloseDevices()
        {
            TheDevice?.Offline();
        }

        /// <summary>Shows the text on the pad; ResultStatus tells whether the pad showed it.</summary>
        public void DisplayText(string text)
        {
            ResultsFields.ResultStatus = OnDevice(device => device.DisplayText(text));
        }

        /// <summary>Puts the form of FormFields on the pad; the button pressed goes to FormFields.Result.</summary>
        public bool ShowForm()
        {
            return OnDevice(device => device.ShowForm());
        }

        /// <summary>
        /// Asks for the customer's signature on the signature screen (the transaction screen for
        /// TransType RequestSignature), which has the pad capture it into ResultsFields.Signature
        /// and the cashier accept it; true when a signature was kept.
        /// </summary>
        public bool RequestSignature()
        {
            PrepareDevice();
            if (TheDevice == null)
            {
                ResultsFields.setException(UNABLE_TO_LOAD_DEVICE);
                return false;
            }
            ThreadGuard.RunSta(() =>
            {
                using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                    IOC.Kernel.Container.GetInstance<IBritetecScreen>().ShowDialog();
            });
            return ResultsFields.Signature.IsValidSignature();
        }

        /// <summary>Runs a command on the selected pad, loaded first; a pad that does not load or fails gives false, with the reason in ResultsFields.</summary>
        private bool OnDevice(Func<IDevice, bool> command)
        {
            PrepareDevice();
            if (TheDevice == null)
            {
                ResultsFields.setException(UNABLE_TO_LOAD_DEVICE);
                return false;
            }
            try
            {
                return command(TheDevice);
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator device command : " + e.Message, Verbosity.Exceptions);
                ResultsFields.setException(e);
                return false;
            }
        }

        /// <summary>Lets go of the loaded driver: offline, disposed and off the message bus.</summary>
        private void DropDevice()
        {
            var device = TheDevice;
            TheDevice = null;
            _devicePinpads = null;
            if (device == null) return;
            try
            {
                device.Offline();
                device.Dispose();
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.DropDevice : " + e.Message, Verbosity.Exceptions);
            }
            MessageBus.UnRegister(device);
        }

        /// <summary>The device name of a SelectedDevice value; older setups name some pads otherwise (the Setup window maps the first two).</summary>
        private static string DeviceName(string selectedDevice)
        {
            switch (selectedDevice.ToLower())
            {
                case "magtekipad": return "MagTek IPad";
                case "verifone": return "VeriFone PINpad 1000SE";
                // The SoftPay panel counts this older name as its own.
                case "vx820": return "VeriFone SoftPay";
                default: return selectedDevice;
            }
        }

        /// <summary>The pad family the screens and drivers compare against, from the device name the settings panels select.</summary>
        private static SelectedPINPad SelectedPinPadOf(string deviceName)
        {
            switch (deviceName)
            {
                case "Clover": return SelectedPINPad.Clover;
                case "PAX MT30-S": return SelectedPINPad.Mt30S;
                case "PAX S80": return SelectedPINPad.S80;
                case "MP200": return SelectedPINPad.MP200;
                case "TransLink": return SelectedPINPad.TransLink;
                case "MagTek IPad": return SelectedPINPad.Magtek;
                case "VeriFone SoftPay": return SelectedPINPad.Vx820;
                case "Ingenico RbaDevice":
                case "Ingenico iCT250": return SelectedPINPad.Ingenico;
                default: return SelectedPINPad.None;
            }
        }

        #endregion

        #region Account

        /// <summary>True in ResultsFields when the gateway takes the setup's account (source key and PIN).</summary>
        public void AccountActive()
        {
            ResultsFields.ResultStatus = Customer.TestAccount(true);
            if (!ResultsFields.ResultStatus) ResultsFields.ResultMessage = "Account not active";
        }

        #endregion
    }
}
