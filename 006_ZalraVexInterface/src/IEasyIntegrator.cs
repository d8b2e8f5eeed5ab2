using System.Xml;

namespace ZalraVex.Interface
{
    /// <summary>
    /// The EI server's hub: one per process (HardwareLibrary.EasyIntegrator, registered as a
    /// singleton). It holds the setup document and the field objects of the current request, the
    /// log, the device in use, and the location and computer ids.
    /// </summary>
    public partial interface IEasyIntegrator
    {
        IConfigFields ConfigFields { get; }
        ICommunicationFields CommunicationFields { get; }
        ITransFields TransFields { get; }
        IFSATransFields FsaTransFields { get; }
        IResultsFields ResultsFields { get; set; }
        ICloseBatchFields CloseBatchFields { get; set; }
        IReportsFields ReportsFields { get; }
        ILog Log { get; }
        IUtilities Utilities { get; }

        /// <summary>The setup document: Params (settings) and Devices (device elements).</summary>
        XmlDocument DocParams { get; set; }
        string Version { get; set; }
        IDevice TheDevice { get; set; }
        IsnDevice SerialNumberDeviceInfo { get; }
        /// <summary>The raw swipe of the current card, when one was read.</summary>
        string Swipe { get; set; }

        /// <summary>Takes the setup sent with a request; false when it cannot be used.</summary>
        bool LoadSetup(string xml);
        /// <summary>Reads Params of the setup root into ConfigFields and CommunicationFields.</summary>
        void SetParams(XmlElement root, bool quietly);

        /// <summary>The location id: the stored one, or (refresh, or none stored) the one VTS gives.</summary>
        string GetLocationId(bool refresh);
        /// <summary>The computer id of this computer at the location, registering it with VTS if needed.</summary>
        string GetComputerId(string locationId);
        /// <summary>True when VTS knows the stored computer id at the stored location.</summary>
        bool ValidateComputerId();
        void SetLocationId(string locationId);
        void SetComputerId(string computerId, string locationId);

        /// <summary>Clears the fields of the finished request.</summary>
        void Clear();

        /// <summary>The pad chosen in the setup's Devices element.</summary>
        SelectedPINPad TheSelectedPinPad { get; set; }
        /// <summary>True while the device is at a point where the cashier's Cancel can stop it.</summary>
        bool AllowSoftwareCancel { get; set; }
        /// <summary>The device shows no prompts of its own (customer-vault requests).</summary>
        bool SilentDevice { get; set; }

        void PrepareCcRequest(string transType);
        string GetXmlRequest(string transType);
        bool GetSignatureAfterTransaction(ref bool isProcessing);

        /// <summary>The running PAX transaction's duplicate check; the EI server completes and drops it after replying.</summary>
        IPaxDupChecker PaxDupChecker { get; set; }
        /// <summary>The form of the ShowForm command.</summary>
        IFormFields FormFields { get; }
    }
}
