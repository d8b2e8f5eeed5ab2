/*
 * Settings panel for the EI server timeout, server port and results-screen timeout. These are
 * stored as attributes of the Params element in the integrator's parameter document. The
 * constructor copies the attributes into text boxes, and SaveSettings writes them back to the XML
 * and into the integrator's communication and config fields. SettingChanged marks the panel dirty
 * on edits.
 */
using System.Xml;
using ZalraVex.Interface;
using HardwareLibrary;
using static ZalraVex.Interface.StaticMethods;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for MivoNoGatewayControl.xaml
    /// </summary>
    /// <inheritdoc />
    public partial class MivoNoGatewayControl : IProcessorControl
    {
        // The Params element
        private readonly XmlElement _parameters;
        /// <summary>
        /// The same integrator supplies both the XML parameters and the live fields that
        /// SaveSettings updates.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;

        #region IProcessorControl

        public bool IsDirty { get; set; }

        public string SourceKey { get; private set; }

        #endregion

        public MivoNoGatewayControl(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();

            _parameters = easyIntegrator.DocParams.DocumentElement.GetElement("Params");

            tbEiServerTimeout.Text = _parameters.GetAttribute("EiTimeout");
            tbServerPort.Text = _parameters.GetAttribute("EiPort");
            tbResultsScreenTimeout.Text = _parameters.GetAttribute("ResultsScreenTimeout");

            // Cleared after the boxes are filled, so loading the stored values leaves the panel
            // clean.
            IsDirty = false;
        }

        #region IProcessorControl

        public void SaveSettings()
        {
            _parameters.SetAttribute("EiTimeout", tbEiServerTimeout.Text);
            _parameters.SetAttribute("EiPort", tbServerPort.Text);

            // EiTimeout and EiPort keep whatever ParseInt returns. Only the results-screen timeout
            // has a fallback.
            _easyIntegrator.CommunicationFields.EiTimeout = ParseInt(tbEiServerTimeout.Text);
            _easyIntegrator.CommunicationFields.EiPort = ParseInt(tbServerPort.Text);
            var screenTimeout = ParseInt(tbResultsScreenTimeout.Text);
            // A parsed value of 0 becomes 60. For example, entering "0" stores 60.
            _easyIntegrator.ConfigFields.ResultsScreenTimeout = screenTimeout == 0 ? 60 : screenTimeout;

            // Written from the adjusted field rather than the text box, so the XML holds 60
            // instead of the 0 entered.
            _parameters.SetAttribute("ResultsScreenTimeout", _easyIntegrator.ConfigFields.ResultsScreenTimeout.ToString());
        }

        #endregion

        private void SettingChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            IsDirty = true;
        }
    }
}
