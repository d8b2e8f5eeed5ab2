/*
 * Holds the integrator's configuration settings and moves them to and from attributes on an
 * XmlElement: setParameters writes them and populate reads them back. Both directions use the same
 * attribute names from the uppercase name properties, so renaming one key changes both.
 * setParameters recomputes a hash from securityVersion, security and EncryptedSwipe and stores it.
 * populate recomputes that hash from the loaded values and, on a mismatch, forces EncryptedSwipe
 * on and may flag tampering. The Processor string drives the processor checks, the effective
 * UseFees value and the status bar text. Clear restores defaults and runs from the IEasyIntegrator
 * constructor, which is the only constructor that sets the integrator used for logging and shared
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using Messaging;
using Messaging.Messages;
using ZalraVex;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// COM interop: ClassInterfaceType.None means no class interface is generated, so COM clients
    /// reach this object only through IConfigFields.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class ConfigFields : IConfigFields
    {
        /// <summary>
        /// Attribute name for AllowModifyTip; private, unlike the public name properties, and used
        /// by both setParameters and populate.
        /// </summary>
        private const String ALLOW_MODIFY_TIP = "AllowModifyTip";
        /// <summary>
        /// Set only by the IEasyIntegrator constructor and used for logging, the reporting
        /// endpoint, the status bar text and gift detection, so it stays null after the
        /// parameterless constructor.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;


        /// <summary>
        /// The names isValidProcessor accepts; only the keys are compared.
        /// </summary>
        public Dictionary<string, string> Processors { get; set; }

        public String PROCESSOR_MIVONO_NET { get { return "MivoNo.net"; } }
        public String PROCESSOR_LOCAL_SERVER { get { return "Local Server"; } }
        public String PROCESSOR_CANADA { get { return "Canada"; } }
        public String PROCESSOR_CANADA_EMV { get { return "Canada-EMV"; } }
        public String PROCESSOR_RAPID_CONNECT { get { return "MivoNoGateway"; } }

        /// <summary>
        /// Builds a new array on each read, always in the order Local Server, MivoNo.net,
        /// Canada-EMV, Canada, MivoNoGateway.
        /// </summary>
        public string[] PROCESSORS
        {
            get
            {
                return new[] { PROCESSOR_LOCAL_SERVER, PROCESSOR_MIVONO_NET, PROCESSOR_CANADA_EMV, PROCESSOR_CANADA, PROCESSOR_RAPID_CONNECT };
            }
        }
                
        /// <summary>
        /// Attribute names used as XML keys by setParameters and populate; some differ from the
        /// property they carry, e.g. ISCANADAEMVMOTO is "IsMoto" and DISABLEVOICEAUTH is
        /// "VoiceAuthDisabled".
        /// </summary>
        public String ACHFORMATS { get { return "ACHFormats"; } }
        public String ALLOWPARTIALAPPROVALS { get { return "AllowPartialApprovals"; } }
        public String BUTTONSCOLOR { get { return "ButtonsColor"; } }
        public String DEFAULTACHFORMAT { get { return "DefaultACHFormat"; } }
        public String DISPLAYRESULTSCREEN { get { return "DisplayResultScreen"; } }
        public String DISPLAYRESULTSCREENONERROR { get { return "DisplayResultScreenOnError"; } }
        public String DISPLAYNORESULT { get { return "DisplayNoResult"; } }
        public String ENCRYPTEDSWIPE { get { return "EncryptedSwipe"; } }
        public String HASH { get { return "Hash"; } }
        public String LOGACTIVE { get { return "LogActive"; } }
        public String LOGDATE { get { return "LogDate"; } }
        public String POPUPONDEBIT { get { return "PopupOnDebit"; } }
        public String ISCANADAEMVMOTO { get { return "IsMoto"; } }
        public String PROCESSAFTERSWIPE { get { return "ProcessAfterSwipe"; } }
        public String PROCESSOR { get { return "Processor"; } }
        public String LOCATIONID { get { return "LocationId"; } }
        public String BILLINGNAMEREQUIRED { get { return "BillingNameRequired"; } }
        public String ADDRESSREQUIRED { get { return "AddressRequired"; } }
        public String ZIPCODEREQUIRED { get { return "ZipcodeRequired"; } }
        public String CVVREQUIRED { get { return "CvvRequired"; } }
        public String PROMPTLAST4DIGITS { get { return "PromptLast4Digits"; } }
        public String CARDALERT { get { return "CardAlert"; } }
        public String AVSUNCHECKED { get { return "AvsUnchecked"; } }
        public String RECURRING { get { return "Recurring"; } }
        public String SCREENCOLOR { get { return "ScreenColor"; } }
        public String SCREENNUMBER { get { return "ScreenNumber"; } }
        public String SECURITY { get { return "Security"; } }
        public String SHOWVIRTUALKEYBOARD { get { return "ShowVirtualKeyboard"; } }
        public String USEACHFORMAT { get { return "UseACHFormat"; } }
        public String USEFEES { get { return "UseFees"; } }
        public String USEGIFT { get { return "UseGift"; } }
        public String USELEVEL2 { get { return "UseLevel2"; } }
        public String USECARDNICKNAME { get { return "UseCardNickname"; } }
        public String REQUIREBILLINGNAME { get { return "RequireBillingName"; } }
        public String DISABLEVOICEAUTH { get { return "VoiceAuthDisabled"; } }
        public String USERPATH { get { return "UserPath"; } }
        public String USETIPS { get { return "UseTips"; } }
        public String USECREDITDEBIT { get { return "UseCreditDebit"; } }
        public String REPORTINGENDPOINT { get { return "ReportingEndpoint"; } }
        public String USEUSERPATH { get { return "UseUserPath"; } }
        public String VERSION { get { return "Version"; } }
        public String RESULTSSCREENTIMEOUT { get { return "ResultsScreenTimeout"; } }
        public String EMERGEPAYOID { get { return "EmergepayOid"; } }
        public String EMERGEPAYAUTHTOKEN { get { return "EmergepayAuthToken"; } }
        public String USEEMERGEPAYFORMANUALTRANSACTIONS { get { return "UseEmergepayForManualTransactions"; } }

        public int ENCRYPTION_SCHEME_VERSION {    get { return 1;  }   }

        /// <summary>
        /// Defaults to true before any populate or Clear.
        /// </summary>
        private bool m_ProcessAfterSwipe=true;
        public Boolean ProcessAfterSwipe { get { return m_ProcessAfterSwipe; } set { m_ProcessAfterSwipe = value; } }
        public String Processor { get; set; }
        public String LocationId { get; set; }
        public String ComputerId { get; set; }

        private bool m_UseFees = false;
        /// <summary>
        /// Reads true only when the stored flag is set and Processor is Local Server; the setter
        /// stores the raw flag. Example: set to true with Processor "MivoNoGateway", it reads
        /// false, so setParameters writes "False" and the stored true is lost from the XML.
        /// </summary>
        public Boolean UseFees { get { return m_UseFees && isLocalServer(); } set { m_UseFees = value; } }
        public Boolean AllowModifyTip { get; set; }

        public Boolean PromptLast4Digits { get; set; }
        public Boolean CardAlert { get; set; }
        public Boolean AvsUnchecked { get; set; }
        public Boolean BillingNameRequired { get; set; }
        public Boolean AddressRequired { get; set; }
        public Boolean ZipcodeRequired { get; set; }
        public Boolean CvvRequired { get; set; }
        public bool UseEmergepayForManualTransactions { get; set; }

        public Boolean DefaultManualControls { get; set; }
        public Boolean DisableVoiceAuth { get; set; }
        public int ShowVirtualKeyboard { get; set; }
        public Boolean EncryptedSwipe { get; set; }
        /// <summary>
        /// Reset to false at the start of each populate and set to true only when the hash check
        /// fails and populate is not quiet.
        /// </summary>
        public Boolean isTampered { get; private set; }
        public Boolean AllowPartialApprovals { get; set; }

        public Boolean UseTips { get; set; }
        public Boolean UseCreditDebit { get; set; }
        public Boolean UseCardNickname { get; set; }
        public Boolean UseGift { get; set; }
        public Boolean Recurring { get; set; }
        public Boolean UseLevel2 { get; set; }
        public Boolean UseUserPath { get; set; }

        public Boolean UseTransactionRecovery { get; set; }

        public string TestModeSecurity { get { return "TEST_MODE_SECURITY_PLACEHOLDER"; } }
        public string TestModeSecurityHash { get; set; }

        /// <summary>
        /// Returns true when the directory exists or is created now; an exception while creating it
        /// is logged on the message bus and gives false. Because UserPath calls this, reading
        /// UserPath can create a directory.
        /// </summary>
        private static bool validPath(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    return true;
                }
                else
                {
                    Directory.CreateDirectory(path);
                    return true;
                }
            }
            catch (Exception e)
            {
                    MessageBus.Send(new LogMessage() { Text = string.Format("Exception in ConfigFields.validPath : {0}", e.Message) });
            }
            return false;
        }

        /// <summary>
        /// The raw stored value; the UserPath getter decides whether it is used.
        /// </summary>
        private string m_UserPath="";
        public String UserPath
        {
            // Falls back to StaticMethods.DefaultPath unless UseUserPath is on and a non-blank
            // path is stored, then sanitizes it and ensures one trailing separator. Example on
            // Windows: "C:\Data" becomes "C:\Data\", and a path that can't be found or created
            // gives "".
            get
            {
                string path =StaticMethods.DefaultPath;
                if (UseUserPath && !string.IsNullOrWhiteSpace(m_UserPath))
                    path=  m_UserPath;
                path= StaticMethods.SanitizePath(path);
                if (!validPath(path))
                    return "";
                string terminator =new string(Path.DirectorySeparatorChar, 1);
                if (path.EndsWith(terminator))
                    return path;
                else
                    return path + terminator;
            }
            set
            {
                m_UserPath = value;
            }
        }

        private Boolean m_DisplayResultScreen = true;
        public Boolean DisplayResultScreen
        {
            get { return m_DisplayResultScreen; }
            set { m_DisplayResultScreen = value; }
        }
        public Boolean DisplayResultScreenOnError { get; set; }
        public Boolean DisplayNoResult { get; set; }

        /// <summary>
        /// Holds the hash read from XML by populate or the one computed by setParameters.
        /// </summary>
        public String hash { get; set; }
        /// <summary>
        /// Kept in plain form: setParameters writes it through Hatzfana.hatzfen and populate reads
        /// it back through Hatzfana.iHatzfen.
        /// </summary>
        public String security { get; set; }

        /// <summary>
        /// Part of the hash input; a value of 0 together with blank hash and security skips the
        /// check in populate.
        /// </summary>
        public int securityVersion { get; set; }

        private bool m_PopupOnDebit=true;
        public Boolean PopupOnDebit
        {
            get { return m_PopupOnDebit; }
            set { m_PopupOnDebit = value; }
        }
        public Boolean IsEmvMoto { get; set; }

        public int ScreenNumber { get; set; }
        public int buttonsColor { get; set; }
        public Boolean useACHFormat { get; set; }
        public String defaultACHFormat { get; set; }
        public String achFormats { get; set; }
        public Boolean LogActive { get; set; }
        public DateTime LogDate { get; set; }
        public int ResultsScreenTimeout { get; set; }
        public string EmergepayOid { get; set; }
        public string EmergepayAuthToken { get; set; }



        /// <summary>
        /// Sets nothing: Processors and _easyIntegrator stay null, so isValidProcessor,
        /// setParameters and the logging paths need the other constructor.
        /// </summary>
        public ConfigFields()
        {

        }

        /// <summary>
        /// Processors lists only MivoNo.net, Local Server and MivoNoGateway, so
        /// isValidProcessor rejects both Canada names even though PROCESSORS offers them.
        /// </summary>
        public ConfigFields(IEasyIntegrator easyIntegrator)
        {
            isTampered = false;
            UseLevel2 = false;
            // Keys and values are identical; adding a duplicate key would throw ArgumentException.
            Processors = new Dictionary<string, string>();
            Processors.Add("MivoNo.net", "MivoNo.net");
            Processors.Add("Local Server", "Local Server");
            Processors.Add("MivoNoGateway", "MivoNoGateway");
            IsEmvMoto = false;
            DisplayNoResult = false;
            DisplayResultScreenOnError = false;
            UseUserPath = false;
            UseGift = false;
            UseCreditDebit = false;
            AllowPartialApprovals = false;
            UseTips = false;
            EncryptedSwipe = false;
            PromptLast4Digits = false;
            AvsUnchecked = false;
            ShowVirtualKeyboard = 0;
            AllowModifyTip = false;
            _easyIntegrator = easyIntegrator;
            // Clear runs last, so its values win over the assignments above wherever both set a
            // field, such as UseTips and UseGift, and Processor becomes Local Server.
            Clear();
        }

        /// <summary>
        /// Writes every setting as a string attribute, with booleans as "True"/"False" from
        /// ToString, and overwrites any attribute of the same name already on the element. LogDate
        /// is not written.
        /// </summary>
        public void setParameters(XmlElement parameters)
        {
            parameters.SetAttribute(REPORTINGENDPOINT, _easyIntegrator.CommunicationFields.ReportingEndpoint.ToString());
            parameters.SetAttribute(SCREENNUMBER, ScreenNumber.ToString());
            parameters.SetAttribute(DISPLAYRESULTSCREEN, DisplayResultScreen.ToString());
            parameters.SetAttribute(DISPLAYRESULTSCREENONERROR, DisplayResultScreenOnError.ToString());
            parameters.SetAttribute(DISPLAYNORESULT, DisplayNoResult.ToString());
            parameters.SetAttribute(POPUPONDEBIT, PopupOnDebit.ToString());
            parameters.SetAttribute(ISCANADAEMVMOTO, IsEmvMoto.ToString());
            parameters.SetAttribute(USELEVEL2, UseLevel2.ToString());
            parameters.SetAttribute(DISABLEVOICEAUTH, DisableVoiceAuth.ToString());
            parameters.SetAttribute(ALLOWPARTIALAPPROVALS, AllowPartialApprovals.ToString());
            parameters.SetAttribute(USEUSERPATH, UseUserPath.ToString());
            // The UserPath getter runs here, so it may create the directory, and it writes "" if
            // that fails.
            parameters.SetAttribute(USERPATH, UserPath);
            parameters.SetAttribute(USETIPS, UseTips.ToString());
            parameters.SetAttribute(USECREDITDEBIT, UseCreditDebit.ToString());
            parameters.SetAttribute(RECURRING, Recurring.ToString());
            parameters.SetAttribute(USEGIFT, UseGift.ToString());
            // Writes the effective value, which is false for any processor other than Local
            // Server.
            parameters.SetAttribute(USEFEES, UseFees.ToString());
            parameters.SetAttribute(PROMPTLAST4DIGITS, PromptLast4Digits.ToString());
            parameters.SetAttribute(CARDALERT, CardAlert.ToString());
            parameters.SetAttribute(AVSUNCHECKED, AvsUnchecked.ToString());
            parameters.SetAttribute(SHOWVIRTUALKEYBOARD, ShowVirtualKeyboard.ToString());
            parameters.SetAttribute(ENCRYPTEDSWIPE, EncryptedSwipe.ToString());
            parameters.SetAttribute(PROCESSAFTERSWIPE, ProcessAfterSwipe.ToString());
            parameters.SetAttribute(PROCESSOR, Processor);
            parameters.SetAttribute(LOCATIONID, LocationId);
            parameters.SetAttribute(USECARDNICKNAME,UseCardNickname.ToString());
            parameters.SetAttribute(LOGACTIVE, LogActive.ToString());
            // The attribute gets the hatzfen form of security, while the hash below uses the plain
            // value.
            parameters.SetAttribute(SECURITY, Hatzfana.hatzfen(security));
            parameters.SetAttribute("TestModeSecurity", Hatzfana.hatzfen(TestModeSecurity));
            parameters.SetAttribute(ALLOW_MODIFY_TIP, AllowModifyTip.ToString());
            TestModeSecurityHash = BritetecHatzpana.britetecHash(securityVersion.ToString() + TestModeSecurity);
            // Uses the same input as populate. Example: version 1, security "abc" and
            // EncryptedSwipe true hash the text "1abcTrue", so an element written here and
            // reloaded unchanged passes the check.
            hash = BritetecHatzpana.britetecHash(securityVersion.ToString() + security + EncryptedSwipe.ToString());
            parameters.SetAttribute(HASH, hash);
            parameters.SetAttribute(VERSION, securityVersion.ToString());
            parameters.SetAttribute(BILLINGNAMEREQUIRED, BillingNameRequired.ToString());
            parameters.SetAttribute(ADDRESSREQUIRED, AddressRequired.ToString());
            parameters.SetAttribute(ZIPCODEREQUIRED, ZipcodeRequired.ToString());
            parameters.SetAttribute(CVVREQUIRED, CvvRequired.ToString());
            parameters.SetAttribute(USEACHFORMAT, useACHFormat.ToString());
            parameters.SetAttribute(ACHFORMATS, achFormats);
            parameters.SetAttribute(DEFAULTACHFORMAT, defaultACHFormat);
            parameters.SetAttribute(RESULTSSCREENTIMEOUT, ResultsScreenTimeout.ToString());
            parameters.SetAttribute(EMERGEPAYOID, EmergepayOid);
            parameters.SetAttribute(EMERGEPAYAUTHTOKEN, EmergepayAuthToken);
            // Writes the same text bool.ToString would give; populate reads it back with
            // StaticMethods.IsTrue.
            parameters.SetAttribute(USEEMERGEPAYFORMANUALTRANSACTIONS, UseEmergepayForManualTransactions ? "True" : "False");
        }

        /// <summary>
        /// Case-insensitive key match, e.g. "local server" is valid and "Canada" is not. With no
        /// catch here, a null Processor throws NullReferenceException to the caller.
        /// </summary>
        public Boolean isValidProcessor()
        {
           return Processors.Any(s => s.Key.ToLower().Equals(Processor.ToLower()));
        }

        /// <summary>
        /// Case-insensitive; a null Processor throws inside the try, which is logged and gives
        /// false.
        /// </summary>
        public Boolean isLocalServer()
        {
            try
            {
                return Processor.ToLower().Equals(PROCESSOR_LOCAL_SERVER.ToLower());
            }
            catch (Exception e)
            {
                _easyIntegrator.Log.log(string.Format("Exception in ConfigFields.isLocalServer : {0}",e.Message), Verbosity.Exceptions);
            }
            return false;
        }

        /// <summary>
        /// Same pattern as isLocalServer, for PROCESSOR_MIVONO_NET.
        /// </summary>
        public Boolean isMivoNoNet()
        {
            try
            {
                return Processor.ToLower().Equals(PROCESSOR_MIVONO_NET.ToLower());
            }
            catch(Exception e)
            {
                _easyIntegrator.Log.log(string.Format("Exception in ConfigFields.isMivoNoNet : {0}", e.Message), Verbosity.Exceptions);
            }
            return false;
        }

        /// <summary>
        /// Returns false whatever Processor holds.
        /// </summary>
        public Boolean IsEmv()
        {
            return false;
        }

        /// <summary>
        /// Returns false whatever Processor holds.
        /// </summary>
        public Boolean isCanada()
        {
            return false;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true for MivoNo.net alone, or for
        /// MivoNoGateway only when the current transaction is a gift transaction.
        /// </summary>
        public Boolean inCustomerMode()
        {
            return Processor.ToLower().Equals(PROCESSOR_MIVONO_NET.ToLower()) || 
                   Processor.ToLower().Equals(PROCESSOR_RAPID_CONNECT.ToLower()) && Trans.isGift( _easyIntegrator.TransFields.TransType,  _easyIntegrator.TransFields.UniqueTransRef);
        }

        /// <summary>
        /// No catch here, so a null Processor throws to the caller.
        /// </summary>
        public Boolean IsRapidConnect()
        {
            return Processor.ToLower().Equals(PROCESSOR_RAPID_CONNECT.ToLower());
        }

        /// <summary>
        /// Item 0 must be a ToolStripStatusLabel or the cast throws, and that exception is logged
        /// instead of being raised. Item 1, when present, gets the processor text, with the machine
        /// name or IP appended for every processor except MivoNo.net.
        /// </summary>
        public void setBar(StatusStrip strip)
        {
            try
            {
                // Empty strip: there is nothing to update.
                if (strip.Items.Count <= 0)
                    return;
                ToolStripStatusLabel lablVersion = (ToolStripStatusLabel)strip.Items[0];
                EIVersion.setBarVersion(lablVersion);
                // Only the version label exists, so the processor text is skipped.
                if (strip.Items.Count == 1)
                    return;
                // Reads Processor through the integrator's ConfigFields rather than from this
                // instance, so the text follows whichever object the integrator holds.
                string proc = _easyIntegrator.ConfigFields.Processor;
                if (!proc.ToLower().Equals(PROCESSOR_MIVONO_NET.ToLower()))
                    proc += " - " + _easyIntegrator.CommunicationFields.MachineNameIP;
                strip.Items[1].Text = "Processor: " + proc;
            }
            catch (Exception e)
            {
                _easyIntegrator.Log.log(string.Format("Exception in ConfigFields.setBar : {0}",e.Message), Verbosity.Exceptions);
            }
        }

        /// <summary>
        /// Builds the same text setBar puts in item 1, but without a try/catch, so a null Processor
        /// throws. Example: Processor "Local Server" and MachineNameIP "POS1" give "Processor:
        /// Local Server - POS1".
        /// </summary>
        public string barProcessor()
        {
            string proc = _easyIntegrator.ConfigFields.Processor;
            if (!proc.ToLower().Equals(PROCESSOR_MIVONO_NET.ToLower()))
                proc += " - " + _easyIntegrator.CommunicationFields.MachineNameIP;
           return "Processor: " + proc;
        }
        /// <summary>
        /// Writes one line of settings at Verbosity.Exceptions level. UseFees shows its effective
        /// value, and reading UserPath runs its getter, which may create the directory. Security,
        /// hash and the tokens are left out.
        /// </summary>
        public void logIt(ILog log)
        {
            string message = "ConfigFields: " +
            "DisplayResultScreen: " + DisplayResultScreen.ToString()  +
            " - DisplayResultScreenOnError: " +  DisplayResultScreenOnError.ToString() +
            " - CardAlert: " + CardAlert.ToString() +
            " - AVSUnchecked: " + AvsUnchecked.ToString() +
            " - PopupOnDebit: " + PopupOnDebit.ToString() +
            " - CandaEmvMoto: " + IsEmvMoto.ToString() +
            " - ProcessAfterSwipe: " +  ProcessAfterSwipe.ToString() +
            " - Processor: " + Processor +
            " - ScreenNumber: " + ScreenNumber.ToString()  +
            " - UseFees: " +  UseFees.ToString()  +
            " - PromptLast4Digits: " +  PromptLast4Digits.ToString()  +
            " - ShowVirtualKeyboard: " +  ShowVirtualKeyboard.ToString()  +
            " - EncryptedSwipe: " +  EncryptedSwipe.ToString()  +
            " - AllowPartialApprovals: " +  AllowPartialApprovals.ToString()  +
            " - UseLevel2: " +  UseLevel2.ToString()  +
            " - UseUserPath: " +  UseUserPath.ToString()  +
             " - UserPath: " +  UserPath +
            " - UseTips: " +  UseTips.ToString()  +
            " - UseCreditDebit: " +  UseCreditDebit.ToString()  +
            " - UseCardNickname: " +  UseCardNickname.ToString();
            log.log(message,Verbosity.Exceptions);
        }

        /// <summary>
        /// Loads every setting from elem, then checks integrity. With quietly true, a hash mismatch
        /// still forces EncryptedSwipe but shows no message and leaves isTampered false.
        /// </summary>
        public void populate(XmlElement elem, bool quietly)
        {
            isTampered = false;
            ProcessAfterSwipe = StaticMethods.IsTrue(elem.GetAttribute(PROCESSAFTERSWIPE));
            Processor = StaticMethods.GetField(elem,PROCESSOR );
            ScreenNumber =StaticMethods.ParseInt( elem.GetAttribute(SCREENNUMBER),1);

            PopupOnDebit = StaticMethods.GetBoolField( elem, POPUPONDEBIT, true);
            IsEmvMoto = StaticMethods.GetBoolField(elem, ISCANADAEMVMOTO,true);
            DisplayResultScreen = StaticMethods.GetBoolField(elem, DISPLAYRESULTSCREEN,true);
            DisplayResultScreenOnError = StaticMethods.GetBoolField(elem,  DISPLAYRESULTSCREENONERROR,false);
            DisplayNoResult = StaticMethods.GetBoolField(elem, DISPLAYNORESULT,false);
            UseTips =StaticMethods.GetBoolField(elem, USETIPS);
            UseCreditDebit = StaticMethods.GetBoolField(elem, USECREDITDEBIT);
            UseGift = StaticMethods.GetBoolField(elem, USEGIFT);
            Recurring = StaticMethods.GetBoolField(elem, RECURRING);
            UseLevel2 = StaticMethods.GetBoolField(elem, USELEVEL2);
            DisableVoiceAuth = StaticMethods.GetBoolField(elem, DISABLEVOICEAUTH);
            AllowPartialApprovals = StaticMethods.GetBoolField(elem, ALLOWPARTIALAPPROVALS);

            UseUserPath = StaticMethods.GetBoolField(elem, USEUSERPATH);
            UserPath = StaticMethods.GetField(elem, USERPATH);
            UseFees = StaticMethods.GetBoolField(elem, USEFEES);
            PromptLast4Digits = StaticMethods.GetBoolField(elem, PROMPTLAST4DIGITS);
            CardAlert = StaticMethods.GetBoolField(elem, CARDALERT,false);
            AvsUnchecked = StaticMethods.GetBoolField(elem, AVSUNCHECKED,false);
            ShowVirtualKeyboard = StaticMethods.GetIntField(elem, SHOWVIRTUALKEYBOARD, 0);
            EncryptedSwipe = StaticMethods.GetBoolField(elem, ENCRYPTEDSWIPE);
            // Stored after iHatzfen, so the hash check below compares against the plain value that
            // setParameters hashed.
            security = Hatzfana.iHatzfen(StaticMethods.GetField(elem, SECURITY));
            securityVersion = StaticMethods.GetIntField(elem, VERSION, 0);
            BillingNameRequired = StaticMethods.GetBoolField(elem, BILLINGNAMEREQUIRED,false);
            AddressRequired = StaticMethods.GetBoolField(elem, ADDRESSREQUIRED,false);
            ZipcodeRequired = StaticMethods.GetBoolField(elem, ZIPCODEREQUIRED,false);
            CvvRequired = StaticMethods.GetBoolField(elem, CVVREQUIRED,false);
            UseCardNickname = StaticMethods.GetBoolField(elem, USECARDNICKNAME);
            LocationId = StaticMethods.GetField(elem, LOCATIONID);
            AllowModifyTip = StaticMethods.GetBoolField(elem, ALLOW_MODIFY_TIP,false);
            ResultsScreenTimeout = StaticMethods.GetIntField(elem, RESULTSSCREENTIMEOUT, 0);
            EmergepayOid = StaticMethods.GetField(elem, EMERGEPAYOID);
            EmergepayAuthToken = StaticMethods.GetField(elem, EMERGEPAYAUTHTOKEN);
            UseEmergepayForManualTransactions = StaticMethods.IsTrue(elem.GetAttribute(USEEMERGEPAYFORMANUALTRANSACTIONS)); ;
           

            useACHFormat = StaticMethods.GetBoolField(elem, USEACHFORMAT);
            achFormats = StaticMethods.GetField(elem, ACHFORMATS);
            defaultACHFormat = StaticMethods.GetField(elem, DEFAULTACHFORMAT);

            // XmlElement.GetAttribute returns "" for a missing attribute, so hash is never null
            // when hash.Equals runs below.
            hash = elem.GetAttribute("Hash");
            LogActive = StaticMethods.GetBoolField(elem, LOGACTIVE);
           
            // A missing or empty LogDate leaves the previous value, and an unparseable one is
            // logged and also leaves it.
            try
            {
                String strDate = StaticMethods.GetField(elem, LOGDATE);
                if (!String.IsNullOrEmpty(strDate))
                    LogDate = DateTime.Parse(strDate);
            }
            catch (Exception e)
            {
                _easyIntegrator.Log.log(string.Format("Exception in ConfigFields.populate : {0}",e.Message), Verbosity.Exceptions);
            }

            // The check runs when a version is set or when hash plus security has non-whitespace
            // text. Example: version 0 with neither attribute present skips it entirely.
            Boolean testHash = securityVersion != 0 || (!string.IsNullOrWhiteSpace(hash + security));
            if (!testHash)
                return;
            // Concatenation turns the int and the bool into text, so this matches the input
            // setParameters hashes, e.g. "1abcTrue". It needs security, securityVersion and
            // EncryptedSwipe to be loaded first, which is why it comes after all the reads.
            string hash2 = BritetecHatzpana.britetecHash(securityVersion + security + EncryptedSwipe);
            if (hash.Equals(hash2))
                return;
            if (!quietly)
            {
                MessageBus.Send(new ShowExceptionMessage() { Message = string.Format("The Integrity of the Setup xml string has been tampered with.{0}Call MivoNo: (800)555-0100", Environment.NewLine) });
                isTampered = true;
            }
            // Runs on every mismatch, quiet or not. It comes after hash2 is computed, so the
            // forced value doesn't enter the comparison.
            EncryptedSwipe = true;
        }

        /// <summary>
        /// Returns 0 in standard mode and 1 otherwise; Clear uses it for ScreenNumber.
        /// </summary>
        public int defaultScreen()
        {
            return EIVersion.inStandardMode() ? 0 : 1;
        }

        /// <summary>
        /// Resets only the listed fields; LocationId, security, hash, the required-field flags,
        /// UseFees, EncryptedSwipe and others keep their values.
        /// </summary>
        public void Clear()
        {
            // After this reset, isLocalServer is true, so UseFees depends only on its stored flag.
            Processor =PROCESSOR_LOCAL_SERVER;
            UseLevel2 = false;
            UseUserPath = false;
            UserPath = "";
            UseTips = false;
            UseCreditDebit = false;
            Recurring = false;
            UseGift = false;
            DisplayResultScreen = true;
            DisplayResultScreenOnError = false;
            DisplayNoResult = false;
            ScreenNumber = defaultScreen();
            PopupOnDebit = true;
            IsEmvMoto = false;
            LogActive = false;
            ProcessAfterSwipe = true;
            useACHFormat = false;
            AllowModifyTip = false;
            defaultACHFormat = "";
            achFormats = "";
            EmergepayOid = "";
            EmergepayAuthToken = "";
            UseEmergepayForManualTransactions = false;
        }
    }
}
