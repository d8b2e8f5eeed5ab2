using System.Xml;
using ZalraVex.Interface;
using static ZalraVex.Interface.StaticMethods;

namespace RentaLia
{
    /// <summary>
    /// Settings of the "Local Server" processor: the payment server's machine name or IP and its
    /// port, kept in the Params element and in the integrator's communication fields (Register
    /// connects to MachineNameIP:Port).
    /// </summary>
    public partial class LocalServerControl : IProcessorControl
    {
        private const string MachineNameIP = "MachineNameIP";
        private const string Port = "Port";

        private readonly IEasyIntegrator _easyIntegrator;
        private readonly XmlElement _parameters;

        public bool IsDirty { get; set; }

        public LocalServerControl(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();

            _parameters = easyIntegrator.DocParams.DocumentElement.GetElement("Params");
            tbMachineNameIP.Text = _parameters.GetAttribute(MachineNameIP);
            tbPort.Text = _parameters.GetAttribute(Port);

            IsDirty = false;
        }

        public void SaveSettings()
        {
            _parameters.SetAttribute(MachineNameIP, tbMachineNameIP.Text.Trim());
            _parameters.SetAttribute(Port, tbPort.Text.Trim());

            _easyIntegrator.CommunicationFields.MachineNameIP = tbMachineNameIP.Text.Trim();
            _easyIntegrator.CommunicationFields.Port = ParseInt(tbPort.Text);
            IsDirty = false;
        }

        private void SettingChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            IsDirty = true;
        }
    }
}
