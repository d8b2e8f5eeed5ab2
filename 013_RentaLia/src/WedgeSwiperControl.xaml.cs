using System.Windows.Controls;
using System.Xml;
using ZalraVex.Interface;

namespace RentaLia
{
    /// <summary>
    /// Settings panel of a keyboard-wedge card reader (an IDTech or MagTek swiper that types the
    /// card's tracks as keystrokes). The reader's element (IDTech_Card_Reader or
    /// MagTek_Card_Reader under Devices) keeps the chosen model in SelectedDevice; the text box
    /// lets the user try a swipe.
    /// </summary>
    public partial class WedgeSwiperControl : UserControl, IDeviceControl
    {
        private const string SelectedDevice = "SelectedDevice";

        private readonly IEasyIntegrator _easyIntegrator;
        private readonly string _name;
        private readonly XmlElement _readerElement;

        public WedgeSwiperControl(IEasyIntegrator easyIntegrator, string name, XmlElement readerElement)
        {
            _easyIntegrator = easyIntegrator;
            _name = name;
            _readerElement = readerElement;
            InitializeComponent();

            lblName.Content = name;
            cbSelectDevice.IsChecked = readerElement.GetAttribute(SelectedDevice).Equals(name);
        }

        /// <summary>
        /// Writes this reader as the selected one when the box is checked; unchecking clears the
        /// selection only if it was this reader.
        /// </summary>
        public bool Save()
        {
            if (cbSelectDevice.IsChecked == true)
                _readerElement.SetAttribute(SelectedDevice, _name);
            else if (_readerElement.GetAttribute(SelectedDevice).Equals(_name))
                _readerElement.SetAttribute(SelectedDevice, string.Empty);
            return true;
        }

        public void UpdateSelectedDeviceState()
        {
            cbSelectDevice.IsChecked = _readerElement.GetAttribute(SelectedDevice).Equals(_name);
        }

        // The dispatcher belongs to the window hosting this panel, so it is left running.
        public void Dispose() { }
    }
}
