/*
 * Edits the Clover pinpad settings held in the integrator's parameter document, then loads the
 * Clover device into the integrator. The constructor walks Devices, Pinpads and Clover in that
 * document, keeps the Clover element, and copies its attributes into text boxes, numeric boxes and
 * check boxes. Save writes every control back onto that same element, then calls SetDevice. The
 * save button runs Save and then replaces this panel's content with the new device's own control.
 * The custom-tips check box gates the four suggestion rows, both at load and through its checked
 * and unchecked handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ZalraVex.Interface;
using BritetecHAL;

namespace RentaLia

{
    /// <summary>
    /// Interaction logic for CloverAdvancedControl.xaml
    /// </summary>
    public partial class CloverAdvancedControl : UserControl, IDisposable, ICloverAdvancedControl
    {
        /// <summary>
        /// Supplies the parameter document read here and receives the device that SetDevice loads.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;

        /// <summary>
        /// The element found under Devices and Pinpads. Save changes its attributes in place rather
        /// than building a new element.
        /// </summary>
        private readonly XmlElement _elem;
        private readonly XmlElement _pinpads;
        private const string DEVICENAME = "Clover";
        /// <summary>
        /// Attribute names used both for reading in the constructor and for writing in Save.
        /// Renaming one changes the stored key in both directions, and values saved under the old
        /// name are no longer read.
        /// </summary>
        private const string TIPAMOUNT = "TipAmount";
        private const string SIGNATURETHRESHOLD = "SignatureThreshold";
        private const string FISCAL_INVOICE_NUMBER_KEY = "FISCAL_INVOICE_NUMBER_KEY";
        private const string INSTALLMENT_PLAN_KEY = "INSTALLMENT_PLAN_KEY";
        private const string ISCUSTOMTIPENABLED = "IsCustomTipEnabled";
        private const string ISTIP1ENABLED = "IsTip1Enabled";
        private const string ISTIP2ENABLED = "IsTip2Enabled";
        private const string ISTIP3ENABLED = "IsTip3Enabled";
        private const string ISTIP4ENABLED = "IsTip4Enabled";
        private const string TIPSUGGESTION1 = "TipSuggestion1";
        private const string TIPSUGGESTION2 = "TipSuggestion2";
        private const string TIPSUGGESTION3 = "TipSuggestion3";
        private const string TIPSUGGESTION4 = "TipSuggestion4";
        private const string TIPMESSAGE1 = "TipMessage1";
        private const string TIPMESSAGE2 = "TipMessage2";
        private const string TIPMESSAGE3 = "TipMessage3";
        private const string TIPMESSAGE4 = "TipMessage4";

        public CloverAdvancedControl(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();
            // Each lookup's result is the parent for the next: Devices, then Pinpads, then the
            // Clover element kept in _elem.
            var devicesElement = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            _pinpads = StaticMethods.GetElement(devicesElement, "Pinpads");
            _elem = StaticMethods.GetElement(_pinpads, DEVICENAME);
            tbTipAmount.Text = StaticMethods.GetField(_elem, TIPAMOUNT);
            tbSigThreshold.Text = StaticMethods.GetField(_elem, SIGNATURETHRESHOLD);
            tbInvoiceKey.Text = StaticMethods.GetField(_elem, FISCAL_INVOICE_NUMBER_KEY);
            tbInstallmentKey.Text = StaticMethods.GetField(_elem, INSTALLMENT_PLAN_KEY);
            chkCustomTipsAllowed.IsChecked = StaticMethods.GetBoolField(_elem, ISCUSTOMTIPENABLED, false);
            // The suggestion amounts and messages are read whether or not custom tips are on, so
            // a save keeps them. Missing amounts default to 0.
            lbTipSuggestion1.Value = StaticMethods.GetIntField(_elem, TIPSUGGESTION1, 0);
            lbTipSuggestion2.Value = StaticMethods.GetIntField(_elem, TIPSUGGESTION2, 0);
            lbTipSuggestion3.Value = StaticMethods.GetIntField(_elem, TIPSUGGESTION3, 0);
            lbTipSuggestion4.Value = StaticMethods.GetIntField(_elem, TIPSUGGESTION4, 0);
            tbTipSuggestion1.Text = StaticMethods.GetField(_elem, TIPMESSAGE1);
            tbTipSuggestion2.Text = StaticMethods.GetField(_elem, TIPMESSAGE2);
            tbTipSuggestion3.Text = StaticMethods.GetField(_elem, TIPMESSAGE3);
            tbTipSuggestion4.Text = StaticMethods.GetField(_elem, TIPMESSAGE4);
            // When custom tips are off, the four flags are forced to false here. Saving without
            // turning custom tips on then writes False for every flag, so stored flags are
            // overwritten while amounts and messages survive.
            if (chkCustomTipsAllowed.IsChecked == true)
            {
                chkTipSuggestion1.IsEnabled = true;
                chkTipSuggestion2.IsEnabled = true;
                chkTipSuggestion3.IsEnabled = true;
                chkTipSuggestion4.IsEnabled = true;
                lbTipSuggestion1.IsEnabled = true;
                lbTipSuggestion2.IsEnabled = true;
                lbTipSuggestion3.IsEnabled = true;
                lbTipSuggestion4.IsEnabled = true;
                tbTipSuggestion1.IsEnabled = true;
                tbTipSuggestion2.IsEnabled = true;
                tbTipSuggestion3.IsEnabled = true;
                tbTipSuggestion4.IsEnabled = true;
                // The suggestion flags are read only when custom tips are on. Missing flags
                // default to false.
                chkTipSuggestion1.IsChecked = StaticMethods.GetBoolField(_elem, ISTIP1ENABLED, false);
                chkTipSuggestion2.IsChecked = StaticMethods.GetBoolField(_elem, ISTIP2ENABLED, false);
                chkTipSuggestion3.IsChecked = StaticMethods.GetBoolField(_elem, ISTIP3ENABLED, false);
                chkTipSuggestion4.IsChecked = StaticMethods.GetBoolField(_elem, ISTIP4ENABLED, false);
            }
            else
            {
                chkTipSuggestion1.IsEnabled = false;
                chkTipSuggestion2.IsEnabled = false;
                chkTipSuggestion3.IsEnabled = false;
                chkTipSuggestion4.IsEnabled = false;
                lbTipSuggestion1.IsEnabled = false;
                lbTipSuggestion2.IsEnabled = false;
                lbTipSuggestion3.IsEnabled = false;
                lbTipSuggestion4.IsEnabled = false;
                tbTipSuggestion1.IsEnabled = false;
                tbTipSuggestion2.IsEnabled = false;
                tbTipSuggestion3.IsEnabled = false;
                tbTipSuggestion4.IsEnabled = false;
                chkTipSuggestion1.IsChecked = false;
                chkTipSuggestion2.IsChecked = false;
                chkTipSuggestion3.IsChecked = false;
                chkTipSuggestion4.IsChecked = false;
            }

        }

        public bool Save()
        {
            // Text is stored exactly as typed, with no validation, and an empty box writes an
            // empty attribute.
            _elem.SetAttribute(TIPAMOUNT, tbTipAmount.Text);
            _elem.SetAttribute(SIGNATURETHRESHOLD, tbSigThreshold.Text);
            _elem.SetAttribute(FISCAL_INVOICE_NUMBER_KEY, tbInvoiceKey.Text);
            _elem.SetAttribute(INSTALLMENT_PLAN_KEY, tbInstallmentKey.Text);
            // IsChecked is a bool?, so ToString gives True or False for a two-state box and an
            // empty string if it is null.
            _elem.SetAttribute(ISCUSTOMTIPENABLED, chkCustomTipsAllowed.IsChecked.ToString());
            _elem.SetAttribute(ISTIP1ENABLED, chkTipSuggestion1.IsChecked.ToString());
            _elem.SetAttribute(ISTIP2ENABLED, chkTipSuggestion2.IsChecked.ToString());
            _elem.SetAttribute(ISTIP3ENABLED, chkTipSuggestion3.IsChecked.ToString());
            _elem.SetAttribute(ISTIP4ENABLED, chkTipSuggestion4.IsChecked.ToString());
            // Value is an int?, loaded at construction; a box the user emptied holds null and is
            // written as an empty string.
            _elem.SetAttribute(TIPSUGGESTION1, lbTipSuggestion1.Value.ToString());
            _elem.SetAttribute(TIPSUGGESTION2, lbTipSuggestion2.Value.ToString());
            _elem.SetAttribute(TIPSUGGESTION3, lbTipSuggestion3.Value.ToString());
            _elem.SetAttribute(TIPSUGGESTION4, lbTipSuggestion4.Value.ToString());
            // These boxes were filled from the stored messages at construction.
            _elem.SetAttribute(TIPMESSAGE1, tbTipSuggestion1.Text);
            _elem.SetAttribute(TIPMESSAGE2, tbTipSuggestion2.Text);
            _elem.SetAttribute(TIPMESSAGE3, tbTipSuggestion3.Text);
            _elem.SetAttribute(TIPMESSAGE4, tbTipSuggestion4.Text);
            // The attributes are written before the device is loaded, so the integrator handed to
            // the loader already sees the updated element.
            SetDevice();
            // Always returns true; an exception from the loader would propagate to the caller
            // instead.
            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
            // Save must run first because it sets TheDevice. The panel's content is then swapped
            // for that device's control, which hides this panel's fields. Save's result is
            // ignored.
            Content = _easyIntegrator.TheDevice.GetUserControl();
        }

        #region IDeviceControl implementation

        void IDeviceControl.Dispose()
        {
            // The dispatcher belongs to the window hosting this panel, so it is left running.
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposing through IDisposable does nothing either.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Sets the device.
        /// </summary>
        public IDevice SetDevice()
        {
            // Loads the named type from the named assembly through BritetecHal, passing the
            // integrator, and replaces whatever device the integrator held. Each call repeats the
            // load.
            _easyIntegrator.TheDevice = BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, "ZalraVex.Clover.dll", "ZalraVex.Clover.Clover");
            return _easyIntegrator.TheDevice;
        }
        /// <summary>
        /// Only enables the rows and leaves their check states alone, so flags cleared by an
        /// earlier uncheck stay cleared.
        /// </summary>
        private void ChkCustomTipsAllowed_Checked(object sender, RoutedEventArgs e)
        {
            chkTipSuggestion1.IsEnabled = true;
            chkTipSuggestion2.IsEnabled = true;
            chkTipSuggestion3.IsEnabled = true;
            chkTipSuggestion4.IsEnabled = true;
            lbTipSuggestion1.IsEnabled = true;
            lbTipSuggestion2.IsEnabled = true;
            lbTipSuggestion3.IsEnabled = true;
            lbTipSuggestion4.IsEnabled = true;
            tbTipSuggestion1.IsEnabled = true;
            tbTipSuggestion2.IsEnabled = true;
            tbTipSuggestion3.IsEnabled = true;
            tbTipSuggestion4.IsEnabled = true;
        }

        private void ChkCustomTipsAllowed_Unchecked(object sender, RoutedEventArgs e)
        {
            chkTipSuggestion1.IsEnabled = false;
            chkTipSuggestion2.IsEnabled = false;
            chkTipSuggestion3.IsEnabled = false;
            chkTipSuggestion4.IsEnabled = false;
            lbTipSuggestion1.IsEnabled = false;
            lbTipSuggestion2.IsEnabled = false;
            lbTipSuggestion3.IsEnabled = false;
            lbTipSuggestion4.IsEnabled = false;
            tbTipSuggestion1.IsEnabled = false;
            tbTipSuggestion2.IsEnabled = false;
            tbTipSuggestion3.IsEnabled = false;
            tbTipSuggestion4.IsEnabled = false;
            // Because the flags are cleared, turning custom tips off and on again before a save
            // loses the earlier choices; amounts and messages are kept.
            chkTipSuggestion1.IsChecked = false;
            chkTipSuggestion2.IsChecked = false;
            chkTipSuggestion3.IsChecked = false;
            chkTipSuggestion4.IsChecked = false;
        }
        /// <summary>
        /// Left empty; calling it changes no state.
        /// </summary>
        public void UpdateSelectedDeviceState()
        {
            //this method is in the interface though not in use...
        }

    }
}
