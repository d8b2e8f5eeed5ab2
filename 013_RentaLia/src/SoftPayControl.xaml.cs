/*
 * Configuration panel for one pinpad device, backed by the Devices/Pinpads/Vx820 elements of the
 * integrator's parameter document. The constructor fills the port list and reads the stored
 * selection and port. Save writes the chosen port back, and the test button loads the device
 * assembly to check the connection. Checkbox changes write the SelectedDevice attribute on the
 * Pinpads element, while the _ignore flag keeps programmatic checkbox updates from reaching those
 * handlers.
 */
#region

using System.Windows;
using System.Xml;
using ZalraVex.Interface;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;

#endregion

namespace RentaLia
{
    /// <summary>
    ///     SoftPay Control
    /// </summary>
    public partial class SoftPayControl : ISoftPayControl
    {
        private const string DeviceName = "VeriFone SoftPay";
        private readonly IEasyIntegrator _easyIntegrator;
        private readonly XmlElement _elem;
        private readonly XmlElement _pinpads;

        /// <summary>
        /// Starts true so the Checked and Unchecked events raised while the constructor sets
        /// IsChecked do not write to the XML; cleared only once loading is done.
        /// </summary>
        private bool _ignore = true;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="easyIntegrator"></param>
        public SoftPayControl( IEasyIntegrator easyIntegrator )
        {
            _easyIntegrator = easyIntegrator;
            
            InitializeComponent();

            //populate port combo box
            foreach ( var port in StaticMethods.FindPorts() )
               cbPorts.Items.Add( port );

            //load data
            var devicesElem = StaticMethods.GetElement( _easyIntegrator.DocParams.DocumentElement, @"Devices" );

            _pinpads = StaticMethods.GetElement( devicesElem, @"Pinpads" );
            _elem = StaticMethods.GetElement( _pinpads, @"Vx820" );

            var selected = _pinpads.GetAttribute( @"SelectedDevice" );
            //checked if selected is softpay/vx820
            cbSelectDevice.IsChecked = selected.Equals( DeviceName ) || selected.ToLower().Equals( @"vx820" );
            // Port wins unless it is empty or whitespace, in which case Vx820Port is used; for
            // example, Port="" and Vx820Port="COM3" selects COM3.
            cbPorts.SelectedItem = string.IsNullOrWhiteSpace( _elem.GetAttribute( @"Port" ) )
                ? _elem.GetAttribute( @"Vx820Port" )
                : _elem.GetAttribute( @"Port" );
            _ignore = false;
        }

        /// <summary>
        ///     Save XmlData
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // Only the port is saved here; SelectedDevice is written as soon as the checkbox
            // changes.
            _elem.SetAttribute( @"Port", (string) cbPorts.SelectedItem );
            return true;
        }

        /// <summary>
        ///     Dispose
        /// </summary>
        public void Dispose()
        {
            // The dispatcher belongs to the window hosting this panel, so it is left running.
        }


        private void btnTest_Click( object sender, RoutedEventArgs e )
        {
            // Save runs before the selection check, so the Port attribute is written even when the
            // test then stops for lack of a port.
            Save();
            if ( cbPorts.SelectedIndex == -1 )
            {
                MessageBus.Send( new ShowAlertMessage {Message = @"Please select a port."} );
                return;
            }

            var device = BritetecHAL.BritetecHal.LoadAssembly<IDevice>(_easyIntegrator, @"ZalraVex.SoftPay.dll", @"ZalraVex.SoftPay.SoftPayDevice");
            device.SetPort( (string) cbPorts.SelectedItem );
            ControlHelpers.UpdateContent update = ControlHelpers.UpdateContentControl;
            // CheckConnection runs synchronously on this thread; only the label text update is
            // queued to the dispatcher.
            Dispatcher.BeginInvoke( update,
                lblAvailable,
                device.CheckConnection()
                    ? @"Success - press Cancel on the device."
                    : @"Cannot connect to SoftPay device" );
            lblAvailable.Visibility = Visibility.Visible;
            // The device is created for each test and taken offline once the result is known.
            device.Offline();
        }


        private void cbSelectDevice_Checked( object sender, RoutedEventArgs e )
        {
            if ( _ignore ) return;

            UpdateSelectedDevice( DeviceName );
        }

        private void cbSelectDevice_Unchecked( object sender, RoutedEventArgs e )
        {
            if ( _ignore ) return;

            UpdateSelectedDevice( string.Empty );
        }

        private void UpdateSelectedDevice( string value )
        {
            // On failure the checkbox is flipped back with _ignore set, so the reverting change
            // does not re-enter this method and the XML stays unchanged.
            if ( !SecurityHelper.CheckSecurity( _easyIntegrator ) )
            {
                _ignore = true;
                cbSelectDevice.IsChecked = !cbSelectDevice.IsChecked.Value;
                _ignore = false;
                return;
            }

            _pinpads.SetAttribute( @"SelectedDevice", value );
            MessageBus.Send( new DeviceSelected() );
        }

        /// <summary>
        ///     Update Control
        /// </summary>
        public void UpdateSelectedDeviceState()
        {
            // Syncs the checkbox from the XML without the handlers writing the value back.
            _ignore = true;

            cbSelectDevice.IsChecked = _pinpads.GetAttribute( @"SelectedDevice" ).Equals( DeviceName );

            _ignore = false;
        }
    }
}
