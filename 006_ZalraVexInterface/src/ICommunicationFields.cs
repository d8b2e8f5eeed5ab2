using System.Xml;

namespace ZalraVex.Interface
{
    /// <summary>
    /// How the EI server reaches its processor, gift server and reporting services
    /// (HardwareLibrary.CommunicationFields). Credentials are kept as stored, Hatzfana-encoded.
    /// </summary>
    public interface ICommunicationFields
    {
        string UserName { get; set; }
        string UserPassword { get; set; }
        bool IsMultiLocation { get; set; }
        string MultiLocationUserName { get; set; }
        string MultiLocationPassword { get; set; }
        int EiPort { get; set; }
        int EiTimeout { get; set; }
        bool InTestMode { get; set; }
        eReportingEndpoint ReportingEndpoint { get; set; }
        /// <summary>Local Server: the payment server's machine name or IP, and its port.</summary>
        string MachineNameIP { get; set; }
        int Port { get; set; }
        string GiftServer { get; set; }
        string GiftServerPassword { get; set; }
        string GiftTestPrimaryURL { get; set; }
        string GiftTestSecondaryURL { get; set; }
        bool LegacyGiftToggle { get; set; }
        string TestServerlessGiftUrl { get; set; }
        string ProdServerlessGiftUrl { get; set; }
        /// <summary>The serverless gift URL of the current mode (test or production).</summary>
        string ServerlessGiftUrl { get; }
        string ServerlessGiftAuthToken { get; set; }

        void populate(XmlElement parameters);
        void setParameters(XmlElement parameters);
        void Clear();
    }
}
