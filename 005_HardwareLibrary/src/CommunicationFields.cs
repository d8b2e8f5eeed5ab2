/*
 * Holds the communication settings read from and written to the setup's Params element. populate
 * loads each setting from the attribute named by its constant, falling back to defaults for the
 * numbers and to Production for an unreadable reporting endpoint. setParameters writes every
 * stored setting back under the same names, so a populate after setParameters sees the same
 * values. Clear resets everything to empty strings, false, Production and the default port and
 * timeout, and the constructor relies on it. ServerlessGiftUrl is computed from the test mode
 * rather than stored.
 */
using System;
using System.Xml;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// The communication settings of the setup's Params element. Credentials stay as stored,
    /// Hatzfana-encoded; whoever uses one decodes it. TSLClass reports a fresh instance, so only
    /// what it copies in is sent.
    /// </summary>
    public class CommunicationFields : ICommunicationFields
    {
        /// <summary>
        /// These attribute names are shared by populate and setParameters, so reading and writing
        /// use the same keys. Renaming one changes what existing setups are read from.
        /// </summary>
        private const string USERNAME = "UserName";
        private const string PASSWORD = "Password";
        private const string ISMULTILOCATION = "IsMultiLocation";
        private const string MULTILOCUSERNAME = "MultiLocUserName";
        private const string MULTILOCPASSWORD = "MultiLocPassword";
        private const string EIPORT = "EiPort";
        private const string EITIMEOUT = "EiTimeout";
        private const string TESTMODE = "TestMode";
        private const string REPORTINGENDPOINT = "ReportingEndpoint";
        private const string MACHINENAMEIP = "MachineNameIP";
        private const string PORT = "Port";
        private const string GIFTSERVER = "GiftServer";
        private const string GIFTSERVERPASSWORD = "GiftServerPassword";
        private const string GIFTTESTPRIMARYURL = "GiftTestPrimaryURL";
        private const string GIFTTESTSECONDARYURL = "GiftTestSecondaryURL";
        private const string LEGACYGIFT = "LegacyGift";
        private const string TESTSERVERLESSGIFTURL = "TestServerlessGiftUrl";
        private const string PRODSERVERLESSGIFTURL = "ProdServerlessGiftUrl";
        private const string SERVERLESSGIFTAUTHTOKEN = "ServerlessGiftAuthToken";

        /// <summary>
        /// These defaults are set by Clear and also passed to GetIntField in populate, so an empty
        /// instance and a freshly read one agree on them.
        /// </summary>
        private const int DEFAULT_EI_PORT = 8000;
        private const int DEFAULT_EI_TIMEOUT = 3600;

        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public bool IsMultiLocation { get; set; }
        public string MultiLocationUserName { get; set; }
        public string MultiLocationPassword { get; set; }
        public int EiPort { get; set; }
        public int EiTimeout { get; set; }
        public bool InTestMode { get; set; }
        public eReportingEndpoint ReportingEndpoint { get; set; }
        public string MachineNameIP { get; set; }
        public int Port { get; set; }
        public string GiftServer { get; set; }
        public string GiftServerPassword { get; set; }
        public string GiftTestPrimaryURL { get; set; }
        public string GiftTestSecondaryURL { get; set; }
        public bool LegacyGiftToggle { get; set; }
        public string TestServerlessGiftUrl { get; set; }
        public string ProdServerlessGiftUrl { get; set; }
        /// <summary>
        /// Derived, not stored: with InTestMode true it is TestServerlessGiftUrl, otherwise
        /// ProdServerlessGiftUrl. setParameters writes only the two sources.
        /// </summary>
        public string ServerlessGiftUrl => InTestMode ? TestServerlessGiftUrl : ProdServerlessGiftUrl;
        public string ServerlessGiftAuthToken { get; set; }

        public CommunicationFields(IEasyIntegrator easyIntegrator)
        {
            // Every instance starts from Clear's values, not from null.
            Clear();
        }

        /// <summary>
        /// Strings become empty rather than null, and EiPort and EiTimeout go back to 8000 and
        /// 3600. Port goes to 0.
        /// </summary>
        public void Clear()
        {
            UserName = "";
            UserPassword = "";
            IsMultiLocation = false;
            MultiLocationUserName = "";
            MultiLocationPassword = "";
            EiPort = DEFAULT_EI_PORT;
            EiTimeout = DEFAULT_EI_TIMEOUT;
            InTestMode = false;
            ReportingEndpoint = eReportingEndpoint.Production;
            MachineNameIP = "";
            Port = 0;
            GiftServer = "";
            GiftServerPassword = "";
            GiftTestPrimaryURL = "";
            GiftTestSecondaryURL = "";
            LegacyGiftToggle = false;
            TestServerlessGiftUrl = "";
            ProdServerlessGiftUrl = "";
            ServerlessGiftAuthToken = "";
        }

        /// <summary>Reads the Params element; a missing or unknown endpoint reads as Production.</summary>
        public void populate(XmlElement parameters)
        {
            UserName = parameters.GetField(USERNAME);
            UserPassword = parameters.GetField(PASSWORD);
            IsMultiLocation = parameters.GetBoolField(ISMULTILOCATION);
            MultiLocationUserName = parameters.GetField(MULTILOCUSERNAME);
            MultiLocationPassword = parameters.GetField(MULTILOCPASSWORD);
            EiPort = parameters.GetIntField(EIPORT, DEFAULT_EI_PORT);
            EiTimeout = parameters.GetIntField(EITIMEOUT, DEFAULT_EI_TIMEOUT);
            InTestMode = parameters.GetBoolField(TESTMODE);
            // "Production" parses to Production, while an empty or unmatched text falls back to
            // Production. Enum.TryParse also accepts a numeric text, even one that names no
            // member.
            ReportingEndpoint = Enum.TryParse(parameters.GetField(REPORTINGENDPOINT), out eReportingEndpoint endpoint)
                ? endpoint
                : eReportingEndpoint.Production;
            MachineNameIP = parameters.GetField(MACHINENAMEIP);
            // Port's fallback is 0, unlike EiPort, which falls back to 8000.
            Port = parameters.GetIntField(PORT, 0);
            GiftServer = parameters.GetField(GIFTSERVER);
            GiftServerPassword = parameters.GetField(GIFTSERVERPASSWORD);
            GiftTestPrimaryURL = parameters.GetField(GIFTTESTPRIMARYURL);
            GiftTestSecondaryURL = parameters.GetField(GIFTTESTSECONDARYURL);
            LegacyGiftToggle = parameters.GetBoolField(LEGACYGIFT);
            TestServerlessGiftUrl = parameters.GetField(TESTSERVERLESSGIFTURL);
            ProdServerlessGiftUrl = parameters.GetField(PRODSERVERLESSGIFTURL);
            ServerlessGiftAuthToken = parameters.GetField(SERVERLESSGIFTAUTHTOKEN);
        }

        /// <summary>
        /// Booleans are written with ToString as "True" or "False", and the endpoint by its enum
        /// name, which Enum.TryParse in populate reads back. Existing attributes with these names
        /// are overwritten.
        /// </summary>
        public void setParameters(XmlElement parameters)
        {
            parameters.SetAttribute(USERNAME, UserName);
            parameters.SetAttribute(PASSWORD, UserPassword);
            parameters.SetAttribute(ISMULTILOCATION, IsMultiLocation.ToString());
            parameters.SetAttribute(MULTILOCUSERNAME, MultiLocationUserName);
            parameters.SetAttribute(MULTILOCPASSWORD, MultiLocationPassword);
            parameters.SetAttribute(EIPORT, EiPort.ToString());
            parameters.SetAttribute(EITIMEOUT, EiTimeout.ToString());
            parameters.SetAttribute(TESTMODE, InTestMode.ToString());
            parameters.SetAttribute(REPORTINGENDPOINT, ReportingEndpoint.ToString());
            parameters.SetAttribute(MACHINENAMEIP, MachineNameIP);
            parameters.SetAttribute(PORT, Port.ToString());
            parameters.SetAttribute(GIFTSERVER, GiftServer);
            parameters.SetAttribute(GIFTSERVERPASSWORD, GiftServerPassword);
            parameters.SetAttribute(GIFTTESTPRIMARYURL, GiftTestPrimaryURL);
            parameters.SetAttribute(GIFTTESTSECONDARYURL, GiftTestSecondaryURL);
            parameters.SetAttribute(LEGACYGIFT, LegacyGiftToggle.ToString());
            parameters.SetAttribute(TESTSERVERLESSGIFTURL, TestServerlessGiftUrl);
            parameters.SetAttribute(PRODSERVERLESSGIFTURL, ProdServerlessGiftUrl);
            parameters.SetAttribute(SERVERLESSGIFTAUTHTOKEN, ServerlessGiftAuthToken);
        }
    }
}
