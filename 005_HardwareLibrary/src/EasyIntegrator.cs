using System;
using System.IO;
using System.Xml;
using Messaging;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// The EI server's hub (IEasyIntegrator), one per process. The POS sends its setup with each
    /// request; LoadSetup takes it as DocParams and reads its Params element into ConfigFields
    /// and CommunicationFields. The location and computer ids come from the setup, the updater's
    /// Computer.txt and VTS.
    /// </summary>
    public partial class EasyIntegrator : IEasyIntegrator
    {
        private const string PARAMS = "Params";
        private const string COMPUTER_FILE = "Computer.txt";

        public IConfigFields ConfigFields { get; private set; }
        public ICommunicationFields CommunicationFields { get; private set; }
        public ITransFields TransFields { get; private set; }
        public IFSATransFields FsaTransFields { get; private set; }
        public IResultsFields ResultsFields { get; set; }
        public ICloseBatchFields CloseBatchFields { get; set; }
        public IReportsFields ReportsFields { get; private set; }
        public ILog Log { get; private set; }
        public IUtilities Utilities { get; private set; }

        public XmlDocument DocParams { get; set; }
        public string Version { get; set; }
        public IDevice TheDevice { get; set; }
        public IsnDevice SerialNumberDeviceInfo { get; private set; }
        public string Swipe { get; set; }
        public SelectedPINPad TheSelectedPinPad { get; set; }
        public bool AllowSoftwareCancel { get; set; }
        public bool SilentDevice { get; set; }

        public EasyIntegrator()
        {
            Log = new Log();
            Log.setEI(this);
            ConfigFields = new ConfigFields(this);
            CommunicationFields = new CommunicationFields(this);
            TransFields = new TransFields(this);
            FsaTransFields = new FsaTransFields(this);
            ResultsFields = new ResultsFields(this);
            CloseBatchFields = new CloseBatchFields();
            ReportsFields = new ReportsFields(this);
            Utilities = new Utilities(this);
            SerialNumberDeviceInfo = new SnDevice();
            DocParams = StaticMethods.BuildParamsDocument(null);
            Version = EIVersion.GetVersion(false);
            Swipe = "";
        }

        #region Setup

        /// <summary>
        /// Takes the setup document sent with a request. False when it does not parse or names no
        /// known processor; a setup whose hash does not match is still taken, flagged as tampered.
        /// </summary>
        public bool LoadSetup(string xml)
        {
            try
            {
                DocParams = StaticMethods.BuildParamsDocument(xml);
                SetParams(DocParams.DocumentElement, false);
                return ConfigFields.isValidProcessor();
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.LoadSetup : " + e.Message, Verbosity.Exceptions);
                return false;
            }
        }

        /// <summary>Reads the Params element of root (added when missing) into the settings.</summary>
        public void SetParams(XmlElement root, bool quietly)
        {
            var parameters = root.GetElement(PARAMS, true);
            ConfigFields.populate(parameters, quietly);
            CommunicationFields.populate(parameters);
        }

        #endregion

        #region Location and computer ids

        /// <summary>
        /// Without refresh, the setup's location id when it has one. Otherwise VTS is asked which
        /// location the gateway source key (CommunicationFields.UserName) belongs to; this computer is
        /// registered there, and its computer id kept for that location. "" when VTS has no answer.
        /// </summary>
        public string GetLocationId(bool refresh)
        {
            if (!refresh && !string.IsNullOrWhiteSpace(ConfigFields.LocationId))
                return ConfigFields.LocationId;

            var sourceKey = Hatzfana.iHatzfen(CommunicationFields.UserName);
            if (string.IsNullOrWhiteSpace(sourceKey))
            {
                Log.log("EasyIntegrator.GetLocationId: no source key to look the location up with", Verbosity.Exceptions);
                return "";
            }
            var computer = VtsUpdate.RegisterComputerBySourceKey(sourceKey, CommunicationFields.ReportingEndpoint);
            if (computer == null || string.IsNullOrWhiteSpace(computer.LocationId))
                return "";
            if (!string.IsNullOrWhiteSpace(computer.ComputerId))
                WriteComputerFile(computer.ComputerId, computer.LocationId);
            return computer.LocationId;
        }

        /// <summary>
        /// The computer id kept for the location (the updater's Computer.txt), else the one VTS
        /// gives when this computer is registered there. A found id becomes ConfigFields.ComputerId.
        /// </summary>
        public string GetComputerId(string locationId)
        {
            if (string.IsNullOrWhiteSpace(locationId)) return "";
            var computerId = global::Utilities.FileHelper.GetComputerId(locationId);
            if (string.IsNullOrWhiteSpace(computerId))
                computerId = VtsUpdate.RegisterComputer(locationId, CommunicationFields.ReportingEndpoint)?.ComputerId;
            if (string.IsNullOrWhiteSpace(computerId)) return "";
            SetComputerId(computerId, locationId);
            return computerId;
        }

        public bool ValidateComputerId()
        {
            var computerId = ConfigFields.ComputerId;
            var locationId = ConfigFields.LocationId;
            if (string.IsNullOrWhiteSpace(computerId) || string.IsNullOrWhiteSpace(locationId)) return false;
            var computer = VtsUpdate.GetComputer(computerId, CommunicationFields.ReportingEndpoint);
            return computer != null && string.Equals(computer.LocationId, locationId, StringComparison.OrdinalIgnoreCase);
        }

        public void SetLocationId(string locationId)
        {
            ConfigFields.LocationId = locationId;
        }

        /// <summary>Keeps the id as this computer's at the location, for the EI server and the updater.</summary>
        public void SetComputerId(string computerId, string locationId)
        {
            ConfigFields.ComputerId = computerId;
            WriteComputerFile(computerId, locationId);
        }

        private void WriteComputerFile(string computerId, string locationId)
        {
            try
            {
                var folder = Path.Combine(global::Utilities.Strings.UpdaterDirectory, locationId);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, COMPUTER_FILE), computerId);
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.SetComputerId : " + e.Message, Verbosity.Exceptions);
            }
        }

        #endregion

        /// <summary>Drops the finished request's fields; the setup and the ids stay.</summary>
        public void Clear()
        {
            TransFields.Clear();
            FsaTransFields.Clear();
            ResultsFields = new ResultsFields(this);
            CloseBatchFields = new CloseBatchFields();
            ReportsFields = new ReportsFields(this);
            Swipe = "";
            FormFields = new FormFields();
        }

        public IPaxDupChecker PaxDupChecker { get; set; }
        public IFormFields FormFields { get; private set; } = new FormFields();
    }
}
