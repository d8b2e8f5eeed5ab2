/*
 * Declares the setup's settings: the chosen processor and the named processor values, location and
 * computer ids, card-entry and prompt flags, result-screen behaviour, ACH formats, log state and
 * Emergepay credentials. Implementations fill the settings from XML elements through populate and
 * setParameters. They also answer the processor checks, write the settings out through logIt and
 * offer Clear.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ZalraVex.Interface
{
    /// <summary>The processor and screen settings of the setup (HardwareLibrary.ConfigFields).</summary>
    public interface IConfigFields
    {
        /// <summary>
        /// A string-to-string map that can be replaced as a whole, unlike the read-only PROCESSOR_
        /// names after it.
        /// </summary>
        Dictionary<string, string> Processors { get; set; }
        string PROCESSOR_MIVONO_NET { get; }
        string PROCESSOR_LOCAL_SERVER { get; }
        string PROCESSOR_RAPID_CONNECT { get; }
        /// <summary>
        /// The upper-case Emergepay members are read-only, while EmergepayOid, EmergepayAuthToken
        /// and UseEmergepayForManualTransactions further down can be set.
        /// </summary>
        string EMERGEPAYOID { get; }
        string EMERGEPAYAUTHTOKEN { get; }
        string USEEMERGEPAYFORMANUALTRANSACTIONS { get; }

        string Processor { get; set; }
        string LocationId { get; set; }
        string ComputerId { get; set; }
        bool ProcessAfterSwipe { get; set; }
        bool UseFees { get; set; }
        bool AllowModifyTip { get; set; }
        bool PromptLast4Digits { get; set; }
        bool CardAlert { get; set; }
        bool AvsUnchecked { get; set; }
        bool BillingNameRequired { get; set; }
        bool AddressRequired { get; set; }
        bool ZipcodeRequired { get; set; }
        bool CvvRequired { get; set; }
        bool UseEmergepayForManualTransactions { get; set; }
        bool DisableVoiceAuth { get; set; }
        /// <summary>
        /// An int, unlike the bool flags around it, so it can hold more than two states.
        /// </summary>
        int ShowVirtualKeyboard { get; set; }
        bool EncryptedSwipe { get; set; }
        /// <summary>
        /// Read-only, like TestModeSecurity, because the contract gives it no setter.
        /// </summary>
        bool isTampered { get; }
        bool AllowPartialApprovals { get; set; }
        bool UseTips { get; set; }
        bool UseCreditDebit { get; set; }
        bool UseCardNickname { get; set; }
        bool Recurring { get; set; }
        bool UseLevel2 { get; set; }
        bool UseUserPath { get; set; }
        string TestModeSecurity { get; }
        string UserPath { get; set; }
        bool DisplayResultScreen { get; set; }
        bool DisplayResultScreenOnError { get; set; }
        bool DisplayNoResult { get; set; }
        string hash { get; set; }
        string security { get; set; }
        int securityVersion { get; set; }
        int ScreenNumber { get; set; }
        bool useACHFormat { get; set; }
        string defaultACHFormat { get; set; }
        string achFormats { get; set; }
        bool LogActive { get; set; }
        DateTime LogDate { get; set; }
        int ResultsScreenTimeout { get; set; }
        string EmergepayOid { get; set; }
        string EmergepayAuthToken { get; set; }

        /// <summary>
        /// Takes the element with a quietly flag, the same pair of arguments
        /// IEasyIntegrator.SetParams takes.
        /// </summary>
        void populate(XmlElement elem, bool quietly);
        void setParameters(XmlElement parameters);
        bool isValidProcessor();
        bool isLocalServer();
        bool isMivoNoNet();
        bool IsRapidConnect();
        bool inCustomerMode();
        void logIt(ILog log);
        void Clear();
    }
}
