/*
 * Drives a payment terminal through the POSLink library for an IEasyIntegrator host. It reads its
 * settings from the host's document parameters and builds manage, payment, report and batch
 * requests. It sends them one at a time under a shared lock and turns each device reply into
 * MessageBus messages, mostly PosLinkPaymentResponse. DoTransaction is the entry point: it checks
 * the device with isActivated, then runs GetCard for gift types or DoSemiIntegratedTransaction for
 * the rest, usually on a background thread. Voids, add-tips and post-auths first look up the
 * original transaction in the ITslClass store and in the device's local detail report. Interrupted
 * payments are recovered through the duplicate checker, RecoverLastTransaction and RecoverTip,
 * using the static _transRef counter, _initialTransRef and flags that MessageBus handlers set from
 * other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ZalraVex.Interface;
using IOC;
using Messaging;
using Messaging.Messages;
using POSLink;
using System.Text.RegularExpressions;
using SimpleInjector;
using HardwareLibrary;
using ZalraVex.Interface.DTO;
using System.IO;
using System.Windows.Controls;
using System.Globalization;

namespace ZalraVex.Mt30S
{
    public class Mt30S : IPax, IEmv, IDevice, IDisposable
	{
		/// <summary>
		/// Attribute names looked up on the MT30S settings element by LoadNewSettings; they are
		/// keys into the configuration, not values.
		/// </summary>
		public static string Comport = "Port";
        public static string SwipeTimeout = "SwipeTimeout";
        public static string SignatureTimeout = "SignatureTimeout";
        private static string REQUEST_SIGNATURE = "RequestSignature";
        private static string SHOW_SIGNATURE = "ShowSignature";
        private static string DEFAULT_TO_TOKEN = "DefaultToToken";
        public static string Baudrate = "BaudRate";
        public static string EnableDupCheck = "EnableDupCheck";
        public static string EnableLogging = "EnablePosLinkLogging";
        public static string DefaultToManualSetting = "DefaultToManual";
        public static string SkipSignatureSetting = "SkipSignatureDefault";
        public static string ShortToken = "ShortToken";
        public static string HighQualitySgn = "HighQualitySgn";

        /// <summary>
        /// Further attribute names and the exact-match CommType values; LoadNewSettings compares
        /// CommType case-sensitively against SSL and TCP only.
        /// </summary>
        private const string Ip = "IP";
        private const string TcpPort = "TCPPort";
        private const string SSL = "SSL";
        private const string TCP = "TCP";
        private const string COM = "COM";
        private const string ComType = "CommType";
        private const string TokenMethod = "TokenMethod";
        private const string ManualEntryAllowed = "AllowManualEntry";

        /// <summary>
        /// Texts matched against device result text or POSLink messages.
        /// DoSemiIntegratedTransaction lowercases result.Msg before searching for the error texts,
        /// so those constants must stay lowercase.
        /// </summary>
        private const string REMOVE_CARD_RESPONSE = "REMOVE CARD FIRST";
        private const string OK_RESPONSE = "OK";
        private const string CONNECT_ERROR = "connect error";
        private const string COMM_ERROR = "comm error";
        private const string SEND_DATA_RECV_ACK_ERROR = "send data recv ack error";
        private const string PACK_ERROR = "pack error";
        private const string UNKNOWN_ERROR = "unknown error";

        /// <summary>
        /// Text of the last failed lookup, set by reference checks and original-transaction lookups
        /// and read by the add-tip branch to choose its reply. It is only ever assigned non-empty
        /// values and is never reset, so it keeps its value across transactions.
        /// </summary>
        private string _primaryError = "";

        /// <summary>
        /// Values of the TokenMethod setting: 1 lets LoadNewSettings turn on GetToken, and 2 turns
        /// on UseTransArmor, the FORCEAUTH and TOKENIZE paths and the TokenRequest tag. The default
        /// 0, or any other value, turns on neither.
        /// </summary>
        private const int GATEWAY_TOKEN_METHOD = 1;
        private const int TRANSARMOR_TOKEN_METHOD = 2;

        /// <summary>
        /// Chooses the reference format reported to the host, "&lt;serial&gt; - &lt;ref&gt;" when
        /// true and "DT&lt;auth&gt; - &lt;ref&gt;" when false; LoadNewSettings defaults it to true.
        /// </summary>
        public bool UseShortToken { get; set; }
        public bool UseHighQualitySgn { get; set; }
        private POSLink.PosLink _posLink;
        private POSLink.CommSetting _settings;
        protected readonly IEasyIntegrator _easyIntegrator;
        /// <summary>
        /// Starting values used by Initialize in the constructor, before LoadNewSettings overwrites
        /// them from the settings element.
        /// </summary>
        private string _baudRate = "9600";
        private string _ip = "10.0.1.75";
        private string _tcpPort = "";
        private string _commType = "COM";
        /// <summary>
        /// Serializes every request and response pair on the single PosLink object: a request is
        /// set on _posLink, ProcessTrans runs and the response is read back. Another thread doing
        /// the same in between would swap either side.
        /// </summary>
        private object _posLinkProcessingLock = new object();
        /// <summary>
        /// Seconds. It is multiplied by 10 wherever the device expects tenths and is also the
        /// length of the SoftwareCancel countdown.
        /// </summary>
        private int _swipeTimeout = 60;
        bool _isActive = false;
        /// <summary>
        /// Both flags are set by MessageBus handlers registered in the constructor; GetSignature
        /// resets _aborted before each capture.
        /// </summary>
        bool _signatureDone = false;
        bool _aborted = false;
        string _signature;
        string _serialNumber;
        string _mid;
        /// <summary>
        /// Set when an approved payment carried the serial number in its ExtData; while it is true,
        /// reset() skips the INIT request. DoSemiIntegratedTransaction clears it at its start.
        /// </summary>
        bool _serialNumberInExtData = false;
        /// <summary>
        /// Set by the AbortCurrent handler so that the cancel reply that follows is dropped rather
        /// than reported. GetCard clears it at start and when it consumes it.
        /// </summary>
        bool _ignoreCancel = false;
        /// <summary>
        /// True from just before the payment request is sent until the reply is handled; the
        /// SoftwareCancel handler sets AllowSoftwareCancel to its negation.
        /// </summary>
        bool _isProcessing = false;
        bool _loggingEnabled = false;
        public int signatureTimeout = 99;
        int _tokenMethod = 0;
        /// <summary>
        /// Static, so a countdown started by one instance blocks another from starting one. It is
        /// created only while null, and DoSemiIntegratedTransaction sets it back to null, so a
        /// second SoftwareCancel in the same transaction starts no new countdown.
        /// </summary>
        static Thread _cancelTimeoutThread = null;
        /// <summary>
        /// -1 means not read since activation. isActivated fills it from the local detail report,
        /// and the duplicate checker and RecoverLastTransaction look up the device record at
        /// _initialTransRef + 1.
        /// </summary>
        int _initialTransRef = -1;
        /// <summary>
        /// Thread of the current background transaction or ShowForm call; the cancel countdown and
        /// ShowForm abort it when it outlives its timeout.
        /// </summary>
        Thread _transThread = null;
        /// <summary>
        /// Static counter for ECR reference numbers. ProcessPaymentRequest advances it when a
        /// request has no reference and takes it back on failure, and CloseBatch resets it to 0.
        /// All instances share it.
        /// </summary>
        protected static int _transRef = 0;
        /// <summary>
        /// True when the original of a void, post-auth or add-tip has a device global UID; those
        /// branches then send the UID in ExtData instead of OrigRefNum.
        /// </summary>
        bool _hasGlobalUID = false;

        /// <summary>
        /// Set in LoadNewSettings only when DefaultToToken is on and the token method is 1.
        /// </summary>
        public bool GetToken { get; set; }
        bool _retrySwipe = false;
        bool _isManualEntry = false;
        public bool DefaultToToken { get; set; }
        public bool AllowManualEntry { get; set; }

        /// <summary>
        /// Starts at -1; GetCurrentDeviceStatus updates it from POSLink, and
        /// SendPaymentRequestToDevice puts it back to -1 after each payment.
        /// </summary>
        PaxReportStatus _currentDeviceStatus = (PaxReportStatus)(-1);
        private readonly ITslClass _tslClass;

        public bool ErrorDetected { get; set; }
        public bool DupCheckEnabled { get; set; }
        /// <summary>
        /// Each assignment, including the one in LoadNewSettings, rewrites the POSLink log
        /// configuration and reattaches it to _posLink through SetupPaxLogging.
        /// </summary>
        public bool LoggingEnabled
        {
            get { return _loggingEnabled; }
            set
            {
                _loggingEnabled = value;
                SetupPaxLogging();
            }
        }
        public bool DefaultToManual { get; set; }
        public string AppVersion { get; set; }
        public string AppName { get; set; }

        public bool SkipSignature { get; set; }

        /// <summary>
        /// Folder under the common application data folder where the device saves signature files.
        /// The getter creates it on each access when it is missing, so its value can be passed
        /// straight to SigSavePath.
        /// </summary>
        private readonly string _sigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GalriNex\\EIServer\\Signature";
        private string SigFilePath
        {
            get
            {
                if (!Directory.Exists(_sigFilePath))
                    Directory.CreateDirectory(_sigFilePath);
                return _sigFilePath;
            }
        }

        public bool BlockingTransaction { get; set; }

        /// <summary>
        /// True only for token method 2; it chooses the FORCEAUTH path for forces and is the only
        /// way DoCreditSaveCardTrans sends anything.
        /// </summary>
        public bool UseTransArmor => _tokenMethod == TRANSARMOR_TOKEN_METHOD;

        public Mt30S(IEasyIntegrator easyIntegrator) : this(easyIntegrator, null) { }

        /// <summary>
        /// Initialize must run first because LoadNewSettings writes into _settings and _posLink. A
        /// null tslClass is resolved from the Kernel container. The handlers registered below run
        /// on the thread that sends each message, and they only set flags or cancel the device
        /// request; the transaction code reads those flags later.
        /// </summary>
        public Mt30S(IEasyIntegrator easyIntegrator, ITslClass tslClass)
        {
            Initialize();

            _easyIntegrator = easyIntegrator;
            _tslClass = tslClass ?? Kernel.Container.GetInstance<ITslClass>();
            LoadNewSettings();

            MessageBus.Receive<SignatureSkipped>(this, m => _signatureDone = true);
            MessageBus.Receive<SignatureDone>(this, m => _signatureDone = true);
            MessageBus.Receive<AbortMt30Signature>(this, m => _aborted = true);
            // Feeds the signature-capture test in DoSemiIntegratedTransaction: with SkipSignature
            // on, a manual entry gets no signature request.
            MessageBus.Receive<IsManualEntry>(this, message => _isManualEntry = message.isManualEntry);

            // Cancels the device request, then for non-gift types starts one background countdown
            // of _swipeTimeout seconds. Example: with 60 the label counts from "Cancelling - 60"
            // down to 0, about 61 seconds, before the fallback runs.
            MessageBus.Receive<SoftwareCancel>(this, m =>
            {
                _posLink.CancelTrans();

                if (_cancelTimeoutThread == null && !Trans.isGift(_easyIntegrator.TransFields.TransType))
                {
                    _cancelTimeoutThread = new Thread(() =>
                    {
                        bool gotResult = false;
                        // gotResult is set by the TransactionComplete that
                        // DoSemiIntegratedTransaction and GetSignature send once the device
                        // replies, which ends the countdown early.
                        MessageBus.Receive<TransactionComplete>(this, TCMessage => { gotResult = true; });

                        int secondsLeft = _swipeTimeout;
                        while (secondsLeft >= 0 && !gotResult && _transThread != null && _transThread.IsAlive)
                        {
                            MessageBus.Send(new UpdateProgressLabel() { Text = $"Cancelling - {secondsLeft}" });
                            Thread.Sleep(1000);
                            secondsLeft--;
                        }
                        
                        // Reached with gotResult still false only when the countdown ran out while
                        // the transaction thread was still alive.
                        if (!gotResult && _transThread != null && _transThread.IsAlive)
                        {
                            try
                            {
                                _transThread?.Abort();
                            }
                            catch (Exception e)
                            {
                                MessageBus.Send(new LogMessage() { Text = $"Aborting transaction thread. - {e}" });
                            }

                            // The aborted thread never reaches the end of
                            // DoSemiIntegratedTransaction, so its cancel state is restored here
                            // and a CancelFallback response releases the host.
                            _easyIntegrator.AllowSoftwareCancel = true;
                            _isProcessing = false;
                            MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "CancelFallback", MerchantId = _mid, IPAddress = _ip });
                        }
                    })
                    { IsBackground = true };
                    _cancelTimeoutThread.Start();
                }
                // AllowSoftwareCancel becomes false while a payment is in flight and true
                // otherwise.
                _easyIntegrator.AllowSoftwareCancel = !_isProcessing;
            });

            // Marks the coming cancel reply as expected, so GetCard, DoSemiIntegratedTransaction
            // and DoCreditSaveCardTrans drop it instead of reporting a cancellation, then cancels
            // the device request and clears the progress label.
            MessageBus.Receive<AbortCurrent>(this, m =>
            {
                _ignoreCancel = true;
                _posLink.CancelTrans();
                MessageBus.Send(new UpdateProgressLabel() { Text = string.Empty });
            });
        }

        /// <summary>
        /// Walks Devices, Pinpads and MT30S in the host's document parameters and applies the
        /// attributes to properties, then to _settings, and last to _posLink.CommSetting. An
        /// exception inside the try is logged and skips the remaining assignments, so later
        /// settings keep their previous values.
        /// </summary>
        public void LoadNewSettings()
        {
            var configsE = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            var pinpadE = StaticMethods.GetElement(configsE, "Pinpads");
            var paxE = StaticMethods.GetElement(pinpadE, "MT30S");
            try
            {
                // RequestSignature and ShowSignature are true when their attribute is absent and
                // follow its boolean value when it is present.
                RequestSignatureCapture = !paxE.HasAttribute(REQUEST_SIGNATURE) || StaticMethods.GetBoolField(paxE, REQUEST_SIGNATURE);
                UseShortToken = StaticMethods.GetBoolField(paxE, ShortToken, true);
                UseHighQualitySgn = StaticMethods.GetBoolField(paxE, HighQualitySgn);
                ShowSignature = !paxE.HasAttribute(SHOW_SIGNATURE) || StaticMethods.GetBoolField(paxE, SHOW_SIGNATURE);
                // Reads the same attribute as ShowSignature, with a default of true.
                DisplaySignature = StaticMethods.GetBoolField(paxE, SHOW_SIGNATURE, true);
                _tokenMethod = StaticMethods.GetIntField(paxE, TokenMethod, 0);
                DefaultToToken = StaticMethods.GetBoolField(paxE, DEFAULT_TO_TOKEN, true);
                // GetToken needs both DefaultToToken and token method 1; token method 2 works
                // through TokenRequest tags instead.
                GetToken = DefaultToToken && _tokenMethod == GATEWAY_TOKEN_METHOD;
                AllowManualEntry = StaticMethods.GetBoolField(paxE, ManualEntryAllowed, true);
                DupCheckEnabled = StaticMethods.GetBoolField(paxE, EnableDupCheck, true);
                LoggingEnabled = StaticMethods.GetBoolField(paxE, EnableLogging, false);
                DefaultToManual = StaticMethods.GetBoolField(paxE, DefaultToManualSetting, false);
                SkipSignature = StaticMethods.GetBoolField(paxE, SkipSignatureSetting, false);
                _settings.SerialPort = paxE.GetAttribute(Comport).ToUpper();
                _baudRate = _settings.BaudRate = paxE.GetAttribute(Baudrate);
                _ip = paxE.GetAttribute(Ip);
                _tcpPort = paxE.GetAttribute(TcpPort);
                string commType = paxE.GetAttribute(ComType);
                // Only exact "SSL" or "TCP" are kept; empty, "COM" or any other text becomes UART.
                // Example: "tcp" in lower case gives UART.
                _commType = string.IsNullOrWhiteSpace(commType) ? "UART" : commType.Equals(SSL) ? SSL : commType.Equals(TCP) ? TCP : "UART";
                _settings.DestPort = _tcpPort;
                _settings.TimeOut = "-1";
                _settings.DestIP = _ip;
                _settings.CommType = _commType;
                // The timeouts are parsed after the connection fields; SetSwipeTimeout and
                // SetSignatureTimeout fall back to 60 and 99 seconds.
                SetSwipeTimeout(paxE.GetAttribute(SwipeTimeout));
                SetSignatureTimeout(paxE.GetAttribute(SignatureTimeout));
                // CommSetting is assigned last so that POSLink receives the fully filled settings
                // object.
                _posLink.CommSetting = _settings;
            }
            catch (Exception ex)
            {
                _easyIntegrator.Log.log("Exception in Mt30S.LoadNewSettings() : " + ex.Message, Verbosity.BASIC);
            }
        }

        /// <summary>
        /// Progress labels are suppressed when the host runs a silent device.
        /// </summary>
        private void SendNotification(string message)
        {
            if (!_easyIntegrator.SilentDevice)
            {
                MessageBus.Send(new UpdateProgressLabel() { Text = message });
            }
        }

        /// <summary>
        /// Has the side effects of isActivated: serial number, MID and _initialTransRef are
        /// refreshed or cleared.
        /// </summary>
        public bool CheckConnection()
        {
            // Ping gets blocked, let's not
            return isActivated();
        }

        /// <summary>
        /// Does nothing until the device is known active. It re-reads the serial with INIT unless
        /// an approved payment already supplied it, and fetches the MID only when none is stored
        /// yet.
        /// </summary>
        public void reset()
        {
            if (!_isActive) return;

            string result;
            // When _serialNumberInExtData is true the serial from the last approval is kept and
            // INIT is not sent.
            if (!_serialNumberInExtData && InitDevice(out result))
            {
                _serialNumber = result;
                // The BRITETEC payvision DLL does not listen to the IPax interface so we need this
                if (_easyIntegrator?.SerialNumberDeviceInfo != null)
                    _easyIntegrator.SerialNumberDeviceInfo.SerialNumber = _serialNumber;
            }

            if (string.IsNullOrWhiteSpace(_mid))
                _mid = GetVariable("MID");
        }

        /// <summary>
        /// Sends INIT to test the device. On success it stores the serial and fills the MID and
        /// _initialTransRef when they are missing. On failure all three go back to their unset
        /// values and ping and ARP results are logged. An exception returns false without changing
        /// _isActive.
        /// </summary>
        public bool isActivated()
        {
            try
            {
                _isActive = InitDevice(out string result);
                if (_isActive)
                {
                    _serialNumber = result;
                    if (_easyIntegrator?.SerialNumberDeviceInfo != null)
                        _easyIntegrator.SerialNumberDeviceInfo.SerialNumber = _serialNumber;
                }

                if (_isActive && string.IsNullOrWhiteSpace(_mid))
                    _mid = GetVariable("MID");

                // Read once per activation; a failed check puts it back to -1, and a report with
                // no records returns -5, so either makes the next successful check read it again.
                if (_isActive && _initialTransRef < 0)
                    _initialTransRef = GetInitialTransactionRef();

                if (!_isActive)
                {
                    _serialNumber = string.Empty;
                    _mid = string.Empty;
                    _initialTransRef = -1;

                    // The logged IP is that of the host's current device (TheDevice cast to
                    // Mt30S). If the host is not an EasyIntegrator the cast throws, which the
                    // catch below turns into false.
                    StaticMethods.LogPingAndArpResults(_easyIntegrator, ((Mt30S)((HardwareLibrary.EasyIntegrator)_easyIntegrator).TheDevice)._ip, false);
                }

                return _isActive;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Sends INIT with a 10-second timeout. If the device answers with code 100003 and the
        /// remove-card text, it waits up to 60 seconds for removal and sends INIT once more. It
        /// records the model name as the current subtype and the application version and name from
        /// ExtData, and returns false when the reply has no serial number.
        /// </summary>
        private bool InitDevice(out string serialNumber)
        {
            var request = new ManageRequest();
            request.EDCType = request.ParseEDCType(string.Empty);
            request.TransType = request.ParseTransType(ParseTransType.INIT);
            request.Timeout = "10"; // Seconds
            request.Trans = -1;

            ManageResponse response = null;
            try
            {
                var result = ProcessManageRequest(request, out response);
                if (response == null)
                {
                    serialNumber = string.Empty;
                    return false;
                }

                bool cardShouldBeRemoved = response.ResultCode == "100003" && response.ResultTxt.Contains(REMOVE_CARD_RESPONSE);
                if (cardShouldBeRemoved)
                {
                    if (WaitForCardRemoval(60000))
                        ProcessManageRequest(request, out response);
                }

                // The subtype changes only when it is empty or differs from the reported model. A
                // reply without a model name sets a fixed default subtype, and GetPresig and
                // DoTransaction's display name follow this value.
                if (string.IsNullOrEmpty(PaxDeviceSubTypes.CurrentPaxDeviceSubtype) ||
                    !PaxDeviceSubTypes.CurrentPaxDeviceSubtype.Equals(response.ModelName))
                    PaxDeviceSubTypes.CurrentPaxDeviceSubtype = !string.IsNullOrEmpty(response.ModelName) ? response.ModelName : "S300";

                serialNumber = response?.SN ?? string.Empty;
                if (response == null || string.IsNullOrEmpty(response.SN))
                {
                    MessageBus.Send(new LogMessage() { Text = "Unable to get the serial number from the device" });
                    return false;
                }

                // Missing host information is only logged; it does not make the check fail.
                var extData = StaticMethods.ParseExtData(response.ExtData);
                AppVersion = extData.AppVersion;
                AppName = extData.AppName;
                if (string.IsNullOrEmpty(extData.AppVersion) || string.IsNullOrEmpty(extData.AppName))
                {
                    MessageBus.Send(new LogMessage() { Text = "Unable to get host info from the device" });
                }

                return result.Code == ProcessTransResultCode.OK;
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage() { Text = $"Exception in Mt30S.GetSerialNumber() - {ex}" });
                serialNumber = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Polls card-insert detection every 2 seconds while the device reports a card still
        /// present, showing an alert each time. It returns true only when the last reply has code
        /// 100000 and OK text. A negative timeout waits without limit. Example: timeout 60000
        /// allows polls at 0, 2000 and so on up to 60000 ms elapsed, 31 sleeps or 62 seconds.
        /// </summary>
        private bool WaitForCardRemoval(int timeout = -1)
        {
            var interval = 2000;
            var totalTimePassed = 0;
            var request = new ManageRequest();
            request.EDCType = request.ParseEDCType(string.Empty);
            request.TransType = request.ParseTransType(ParseTransType.CARDINSERTDETECTION);
            request.Timeout = "10"; // Seconds
            request.Trans = -1;

            ManageResponse response = null;
            try
            {
                ProcessManageRequest(request, out response);
                while (response.ResultCode == "100003" && response.ResultTxt.Contains(REMOVE_CARD_RESPONSE) && (timeout < 0 || totalTimePassed <= timeout))
                {
                    MessageBus.Send(new PopAlertOnUiThread() { Message = "Please have customer remove card." });
                    Thread.Sleep(interval);
                    totalTimePassed += interval;
                    ProcessManageRequest(request, out response);
                }

                // The alert is closed whether the card was removed or the wait ran out.
                MessageBus.Send(new CloseAlertWindow());

                return response.ResultCode == "100000" && response.ResultTxt.Contains(OK_RESPONSE);
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage() { Text = $"Exception while checking for card removal - {ex}" });
                return false;
            }
        }

        public void OpenPort() { }

        public bool IsActive() { return _isActive; }

        public void SetActive(bool active) { }

        public void Online() { }

        public void HardReset()
        {
            reset();
        }

        public void StopReading()
        {
            throw new NotSupportedException();
        }

        public void Offline() { }

        /// <summary>Not supported by this device; always throws NotSupportedException.</summary>
        public void SetCard(bool debitEnabled)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports success without contacting the device.
        /// </summary>
        public bool ForceOnLine() { return true; }

        public void Dispose() { }

        public string ApplicationId { get; set; }

        public string ParameterId { get; set; }

        /// <summary>
        /// Gift swipe path. It asks the device for a magnetic swipe with manual entry off and a
        /// timeout of _swipeTimeout tenths (60 gives "600"), then wraps the tracks and publishes
        /// them as SwipeReceived. Cancel, timeout and failed-read replies become CancelTransaction
        /// or a retry message instead.
        /// </summary>
        public void GetCard()
        {
            // The BRITETEC payvision DLL does not listen to the IPax interface so we need this
            if(_easyIntegrator?.SerialNumberDeviceInfo != null)
            {
                _easyIntegrator.SerialNumberDeviceInfo.SerialNumber = _serialNumber;
            }

            // Resets the cancel state for this swipe; an AbortCurrent during the wait sets
            // _ignoreCancel again before the reply is examined.
            _ignoreCancel = false;
            _easyIntegrator.AllowSoftwareCancel = true;

            var request = new ManageRequest()
                          {
                              MagneticSwipeEntryFlag = "1",
                              ManualEntryFlag = "0",
                              Timeout = (_swipeTimeout * 10).ToString() // Timeout is in tenths of seconds
                          };

            request.TransType = request.ParseTransType(ParseTransType.INPUTACCOUNT);
			request.Trans = request.ParseTrans(ParseTrans.SALE);
            // The EDC type follows the transaction type, GIFT for gift transactions and CREDIT
            // otherwise.
            var edcType = Trans.isGift(_easyIntegrator.TransFields.TransType) ? "GIFT" : "CREDIT";
			request.EDCType = request.ParseEDCType(edcType);

            ManageResponse response = null;
            var result = ProcessManageRequest(request, out response);
            // A missing or ERROR result marks the device inactive, so the next DoTransaction runs
            // isActivated again before sending anything.
            if (result == null || result.Code == ProcessTransResultCode.ERROR)
            {
                _isActive = false;
                _easyIntegrator.Log.log("Error processing transaction on Mt30S - " + (result != null ? result.Msg : "Lost communication."), Verbosity.BASIC);
            }
            else if (response == null)
            {
                return;
            }
            else if (response.ResultCode == "100002") // user cancel
            {
                // A cancel caused by AbortCurrent is consumed silently and the flag is cleared.
                if (_ignoreCancel)
                {
                    _ignoreCancel = false;
                }
                else
                {
                    _easyIntegrator.ResultsFields.ResultMessage = "Transaction Cancelled-PAX";
                    MessageBus.Send(new CancelTransaction());
                }
            }
            else if (response.ResultCode == "100019") // Failed swipe read
            {
                MessageBus.Send(new UpdateProgressLabel() { Text = "Unable to read card. Please have customer try again." });
                // _retrySwipe keeps DoTransaction and DoSemiIntegratedTransaction from overwriting
                // this retry message with their usual progress labels.
                _retrySwipe = true;
                MessageBus.Send(new ReactivateOnPaxDeviceGiftError());
            }
            else if (response.ResultCode == "100001") // Timeout
            {
                _easyIntegrator.ResultsFields.ResultMessage = "Transaction Timeout-PAX";
                MessageBus.Send(new CancelTransaction());
            }
            else
            {
                var track1 = response.Track1Data;
                var track2 = response.Track2Data;
                // EntryMethod stays empty for any other entry mode; DoTransaction clears it before
                // each run.
                if (response.EntryMode.Equals("1")) EntryMethod = "Swiped";
                if (response.EntryMode.Equals("2")) EntryMethod = "Contactless";

                // Track 2 is required, so a read without it is handled like a failed swipe.
                if (string.IsNullOrWhiteSpace(track2))
                {
                    MessageBus.Send(new UpdateProgressLabel() { Text = "Unable to read card. Please have customer try again." });
                    _retrySwipe = true;
                    MessageBus.Send(new ReactivateOnPaxDeviceGiftError());
                    return;
                }
                _retrySwipe = false;

                var pan = response.PAN;
                var expiryDate = response.ExpiryDate;
                // The result codes handled above never reach this point; any other nonzero code
                // ends the swipe with its result text and a "-PAX" suffix.
                int resultCode = StaticMethods.ParseInt(response.ResultCode, 0);
                if (resultCode != 0)
                {
                    _easyIntegrator.ResultsFields.ResultMessage = resultCode == 100002 ? "Transaction Cancelled-PAX" : response.ResultTxt + "-PAX";
                    return;
                }

                // The tracks are wrapped in the Swipe start and end markers, track 1 first when
                // present, and the host receives them in this combined form.
                string decodedString;
                if (string.IsNullOrWhiteSpace(track1))
                    decodedString = Swipe.T2_START + track2 + Swipe.T2_END;
                else
                    decodedString = Swipe.T1_START + track1 + Swipe.T1_END + Swipe.T2_START + track2 + Swipe.T2_END;

                if (string.IsNullOrWhiteSpace(decodedString))
                {
                    MessageBus.Send(new ShowAlertMessage() { Message = "Unable to read card." });
                    return;
                }

                _easyIntegrator.AllowSoftwareCancel = true;
                _easyIntegrator.Swipe = decodedString;
                MessageBus.Send(new SwipeReceived() { Swipe = decodedString });
            }
        }

        /// <summary>
        /// Runs a local detail report with an empty reference. When the device answers 000000 it
        /// returns TotalRecord, or -5 when the count is empty or "0"; a failure or exception
        /// returns 0. Example: TotalRecord "12" gives 12, and recovery then looks up reference 13.
        /// </summary>
        private int GetInitialTransactionRef()
        {
            try
            {
                var result = GetTransaction(string.Empty);
                if (result.Code == ProcessTransResultCode.OK)
                {
                    var response = _posLink.ReportResponse;
                    if (response != null)
                    {
                        if (response.ResultCode == "000000")
                        {
                            // int.Parse throws on a non-numeric count, and the catch below turns
                            // that into 0.
                            return string.IsNullOrWhiteSpace(response.TotalRecord) || response.TotalRecord.Equals("0") ? -5 : int.Parse(response.TotalRecord);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage() { Text = $"Exception getting initial report - {ex}" });
                return 0; // This magic number is the transaction link id generated when the tcm is first loaded on the pinpad
            }

            return 0; // This magic number is the transaction link id generated when the tcm is first loaded on the pinpad
        }

        /// <summary>
        /// Splits UniqueTransRef for void and add-tip, and ApprovalNumber otherwise, on '-' into
        /// serial and reference, trimming both. Both must be non-empty, else an error reply is sent
        /// and _primaryError set. Example: "X1 - 45" gives serial "X1" and reference "45"; "ABC"
        /// fails; a third part is ignored.
        /// </summary>
        private bool TryParseTransactionReference(out string transRefNum, out string transSerial)
        {
            var refParts = (Trans.isVoid(_easyIntegrator.TransFields?.TransType) || Trans.isAddTip(_easyIntegrator.TransFields?.TransType)) ?
                _easyIntegrator.TransFields?.UniqueTransRef.Split('-') :
                _easyIntegrator.TransFields?.ApprovalNumber.Split('-');
            bool isValidReference;
            if (refParts == null || refParts.Length < 2)
            {
                transSerial = string.Empty;
                transRefNum = string.Empty;
                isValidReference = false;
            }
            else
            {
                transSerial = refParts[0].Trim();
                transRefNum = refParts[1].Trim();
                isValidReference = !string.IsNullOrEmpty(transSerial) && !string.IsNullOrEmpty(transRefNum);
            }

            if (!isValidReference)
            {
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = _primaryError = "Invalid Transaction Reference", MerchantId = _mid });
            }

            return isValidReference;
        }

        /// <summary>
        /// Looks up OriginalUniqueTransRef in the store. On a miss the host is answered here, so
        /// callers simply return when this gives null.
        /// </summary>
        private TransactionDetails GetTransactionFromTsl()
        {
            TransactionDetails originalTransaction = _tslClass.GetTransaction(_easyIntegrator.TransFields?.OriginalUniqueTransRef);
            if (originalTransaction == null)
            {
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = _primaryError = "Unable to find original transaction", MerchantId = _mid });
            }
            return originalTransaction;
        }

        /// <summary>
        /// Does a transaction that also offers signature capture.
        /// </summary>
        public void DoSemiIntegratedTransaction()
        {
            // Resets per-transaction state, then runs in stages: skip when the last result is the
            // record at _initialTransRef, duplicate check, field validation, building a
            // PaymentRequest whose ExtData gathers XML tags for the transaction type, sending it,
            // and reporting the reply. Setting _cancelTimeoutThread to null lets the next
            // SoftwareCancel start a fresh countdown.
            _cancelTimeoutThread = null;
            _serialNumberInExtData = false;
            _ignoreCancel = false;
            _signature = string.Empty;
            _easyIntegrator.AllowSoftwareCancel = true;
            _hasGlobalUID = false;

            MessageBus.Send(new UseShortTokenMessage() { UseShortToken = UseShortToken });

            string authToken = null;
            // Debit sales are sent as credit sales; after an approval whose EDC type is DEBIT the
            // type is switched back to DebitSale below.
            if (_easyIntegrator.TransFields.TransType == "DebitSale")
            {
                _easyIntegrator.TransFields.TransType = "CreditSale";
            }

            // When the previous result succeeded and the reference part of its ID equals
            // _initialTransRef, the method returns without sending. Example: UniqueTransID "X1 -
            // 12" with _initialTransRef 12 returns here.
            if (_easyIntegrator.ResultsFields.ResultStatus)
            {
                var uniqueTransIdParts = _easyIntegrator.ResultsFields.UniqueTransID.Split('-');
                if (uniqueTransIdParts.Length > 1)
                {
                    var oldTransRef = int.Parse(uniqueTransIdParts[1]);
                    if (oldTransRef == _initialTransRef)
                        return;
                }
            }

            // The duplicate checker is created only when the host has none and is then reused. It
            // is keyed by total amount, device serial and _initialTransRef + 1, and carries a
            // clone of the transaction fields.
            if (ShouldCheckForDuplicate())
            {
                // PAX Unique Ref Num is internal, no need to check
                if (_easyIntegrator.PaxDupChecker == null)
                {
                    var dupChecker = new PaxDupChecker(
                        _easyIntegrator.TransFields.AmountTotal,
                        _serialNumber,
                        _initialTransRef + 1)
                    {
                        TransFields = (HardwareLibrary.TransFields)_easyIntegrator.TransFields.safeClone(_easyIntegrator)
                    };
                    _easyIntegrator.PaxDupChecker = dupChecker;
                }

                var duplicateStatus = _easyIntegrator.PaxDupChecker.IsDuplicateDetected();
                Messaging.MessageBus.Send(new LogMessage() { Text = $"Duplicate check status - {duplicateStatus}" });
                bool sentRecovered = false;
                // Start records the new attempt. Unfinished and Duplicate go to
                // ReportResultsToTsl, which returns false only after it has answered the host with
                // the found record; this transaction then stops.
                switch (duplicateStatus)
                {
                    case DuplicateStatus.Start:
                        _easyIntegrator.PaxDupChecker.BeginTransaction();
                        break;
                    case DuplicateStatus.Unfinished:
                        sentRecovered = true;
                        break;
                    case DuplicateStatus.Duplicate:
                        sentRecovered = true;
                        break;
                }

                if (sentRecovered)
                {
                    bool retValue = ReportResultsToTsl((PaxDupChecker)_easyIntegrator.PaxDupChecker, duplicateStatus);
                    if (!retValue)
                        return;
                }
            }

            // ValidateTransFieldsData also truncates the text fields before the checks.
            if (!ValidateTransFieldsData(out var invalidDataResponse))
            {
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = invalidDataResponse, MerchantId = _mid });
                return;
            }

            // Amounts go to the device as whole cents with the tip split out of the total.
            // Example: total 25.50 with tip 3.00 and UseTips gives Amount "2250" and TipAmt "300";
            // with UseTips off, TipAmt is empty and Amount is "2550". The int casts drop fractions
            // of a cent.
            var tipAmount = _easyIntegrator.ConfigFields.UseTips ? (int)(_easyIntegrator.TransFields.AmountTip * 100) : 0;
            var request = new PaymentRequest()
            {
                Amount = ((int)(_easyIntegrator.TransFields.AmountTotal * 100 - tipAmount)).ToString(),
                TipAmt = tipAmount == 0 ? string.Empty : tipAmount.ToString(),
                ECRRefNum = _easyIntegrator.TransFields.TransactionReference
            };

            // Report status event received over LAN
            request.ExtData += $"<{XmlTags.ReportStatus}>1</{XmlTags.ReportStatus}>";

            // Passed to the host in the response; it becomes true for stored-token payments,
            // voids, add-tips and post-auths.
            bool isTokenTransaction = false;
            TransactionDetails originalTransaction = null;

            // A UniqueTransRef without '-' is sent as a card token with its expiry date and the
            // original card type, or 99 when the store has no original. RequestSignatureCapture is
            // set to false on the instance until LoadNewSettings runs again. The field is cleared
            // so the branches below do not treat it as a device reference.
            if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.UniqueTransRef) &&
                !_easyIntegrator.TransFields.UniqueTransRef.Contains("-"))
            {
                isTokenTransaction = true;
                RequestSignatureCapture = false;
                request.ExtData += $"<{XmlTags.Token}>{_easyIntegrator.TransFields.UniqueTransRef}</{XmlTags.Token}><{XmlTags.ExpDate}>{_easyIntegrator.TransFields.AccountExpirationDate}</{XmlTags.ExpDate}>";

                originalTransaction = GetTransactionFromTsl();
                request.ExtData += originalTransaction != null ? $"<{XmlTags.CardType}>{CardTypeParser.ReverseCardTypeLookup(originalTransaction.AccountCardType)}</{XmlTags.CardType}>" : $"<{XmlTags.CardType}>99</{XmlTags.CardType}>";

                _easyIntegrator.TransFields.UniqueTransRef = string.Empty;
            }

            // A signature is requested on the device only for types that are not token, void,
            // add-tip, debit, force, save-card or return; with SkipSignature on, manual entries
            // are left out too.
            if (RequestSignatureCapture &&
                !isTokenTransaction &&
                _easyIntegrator.TransFields.TransType != TransTypes.Void &&
                _easyIntegrator.TransFields.TransType != TransTypes.CreditAddTip &&
                !Trans.isDebit(_easyIntegrator.TransFields.TransType) &&
                _easyIntegrator.TransFields.TransType != TransTypes.CreditForce &&
                _easyIntegrator.TransFields.TransType != TransTypes.CreditSaveCard &&
                _easyIntegrator.TransFields.TransType != TransTypes.CreditReturn &&
                (!SkipSignature || !_isManualEntry))
            {
                request.ExtData += $"<{XmlTags.SignatureCapture}>1</{XmlTags.SignatureCapture}>";
            }

            MessageBus.Send(new LogMessage() { Text = $"UniqueTransID: {UniqueTransId} SkipSignature: {SkipSignature} RequestSignatureCapture: {RequestSignatureCapture} TransType: {_easyIntegrator.TransFields.TransType}" });

            ReportResponse originalTransReport = null;
            string transRefNum = string.Empty;
            string transSerial = string.Empty;
            string globalUID = string.Empty;
            // Each branch sets tender and transaction type; the reference-based branches return
            // early, after a reply has been sent, when the original cannot be found or checked.
            switch (_easyIntegrator.TransFields.TransType)
            {
                // DebitSale cannot reach this point because it was rewritten above; sales add an
                // order-number tag.
                case TransTypes.CreditSale:
                case TransTypes.DebitSale:
                    request.TenderType = request.ParseTenderType(ParseTenderType.Credit);
                    request.TransType = request.ParseTransType(ParseTransType.SALE);
                    request.ExtData = AddOrderNumber(request.ExtData);
                    break;
                // A UniqueTransRef is copied into ApprovalNumber. An approval number containing
                // '-' marks a post-auth of an earlier authorization; any other approval number is
                // a voice-authorized force, which DisableVoiceAuth blocks.
                case TransTypes.CreditForce:
                    request.TenderType = request.ParseTenderType(ParseTenderType.Credit);

                    if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.UniqueTransRef))
                        _easyIntegrator.TransFields.ApprovalNumber = _easyIntegrator.TransFields.UniqueTransRef;

                    bool isPostAuth = !string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.ApprovalNumber) &&
                                      _easyIntegrator.TransFields.ApprovalNumber.Contains("-");

                    // With token method 2 the device always gets FORCEAUTH. A post-auth takes the
                    // token after "TA_" in the original's UniqueTransId. Example:
                    // "PAX_7|TA_abc123" gives token "abc123" plus the original's expiry, card type
                    // and approval code.
                    if (UseTransArmor)
                    {
                        request.TransType = request.ParseTransType("FORCEAUTH");

                        if (isPostAuth)
                        {
                            isTokenTransaction = true;

                            originalTransaction = GetTransactionFromTsl();
                            if (originalTransaction == null)
                                return;

                            var uniqueTransIdParts = originalTransaction.UniqueTransId?.Split(new[] { "TA_" }, StringSplitOptions.None);
                            if (uniqueTransIdParts != null && uniqueTransIdParts.Length > 1)
                            {
                                authToken = uniqueTransIdParts[1].Trim();
                                request.ExtData += $"<{XmlTags.Token}>{authToken}</{XmlTags.Token}>" +
                                    $"<{XmlTags.ExpDate}>{originalTransaction.AccountExpiryDate}</{XmlTags.ExpDate}>" +
                                    $"<{XmlTags.CardType}>{CardTypeParser.ReverseCardTypeLookup(originalTransaction.AccountCardType)}</{XmlTags.CardType}>";
                                request.AuthCode = originalTransaction.ApprovalNumberResult;
                            }
                            else
                            {
                                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Could not find original Auth token.", MerchantId = _mid, IPAddress = _ip });
                                return;
                            }
                        }
                        else if (_easyIntegrator.ConfigFields.DisableVoiceAuth)
                        {
                            MessageBus.Send(new PosLinkPaymentResponse() { ApprovedAmount = "0", ResultTxt = "Transaction not allowed. Voice authorizations are disabled.", MerchantId = _mid, IPAddress = _ip });
                            return;
                        }
                        else
                        {
                            // This condition holds whenever UseTransArmor does, so voice forces
                            // under token method 2 always request a token.
                            if (_tokenMethod == TRANSARMOR_TOKEN_METHOD)
                            {
                                request.ExtData += $"<{XmlTags.TokenRequest}>1</{XmlTags.TokenRequest}>";
                            }
                            request.AuthCode = _easyIntegrator.TransFields.ApprovalNumber;
                        }
                    }
                    else
                    {
                        // Without token method 2, a post-auth uses POSTAUTH and a voice force uses
                        // FORCEAUTH; an empty approval number sends the force with no reference at
                        // all.
                        request.TransType = request.ParseTransType(isPostAuth ? "POSTAUTH" : "FORCEAUTH");
                        if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.ApprovalNumber))
                        {
                            if (isPostAuth)
                            {
                                isTokenTransaction = true;
                                // References without "DT" are serial and reference pairs. The
                                // device record supplies OrigRefNum; the serial must match this
                                // device only when the original was taken at the current address.
                                if (!_easyIntegrator.TransFields.UniqueTransRef.StartsWith("DT"))
                                {
                                    if (!TryParseTransactionReference(out transRefNum,
                                            out transSerial)) return;

                                    originalTransaction = GetTransactionFromTsl();
                                    if (originalTransaction == null) return;

                                    originalTransReport = GetOriginalTransactionWithIpAddress(transRefNum, transSerial,
                                        originalTransaction.DeviceIPAddress); // RefNum is from original transaction result
                                    if (originalTransReport == null) return;

                                    request.OrigRefNum = originalTransReport.RefNum;
                                }
                                else
                                {
                                    // DT references read "DT<auth> - <ref>". Example: "DT123456 -
                                    // 78" gives AuthCode "123456" and RefNum "78", and a global
                                    // UID from the store, when present, replaces OrigRefNum.
                                    var transRefParts = _easyIntegrator.TransFields.UniqueTransRef.Split('-');
                                    if (transRefParts.Length < 2)
                                    {
                                        MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Invalid DT Transaction Reference", MerchantId = _mid });
                                        return;
                                    }

                                    originalTransaction = GetTransactionFromTsl();
                                    if (originalTransaction == null)
                                        return;

                                    globalUID = originalTransaction.PaxGlobalUID;
                                    _hasGlobalUID = !string.IsNullOrEmpty(globalUID);

                                    originalTransReport = new ReportResponse { AuthCode = transRefParts[0].Substring(2).Trim(), RefNum = transRefParts[1].Trim() };
                                    request.AuthCode = originalTransReport.AuthCode;
                                    if (_hasGlobalUID)
                                        request.ExtData += $"<{XmlTags.GlobalUID}>{globalUID}</{XmlTags.GlobalUID}>";
                                    else
                                        request.OrigRefNum = originalTransReport.RefNum;
                                }
                            }
                            else
                            {
                                // A voice-authorized force is refused when the host disables voice
                                // authorizations.
                                if (_easyIntegrator.ConfigFields.DisableVoiceAuth)
                                {
                                    MessageBus.Send(new PosLinkPaymentResponse() { ApprovedAmount = "0", ResultTxt = "Transaction not allowed. Voice authorizations are disabled.", MerchantId = _mid, IPAddress = _ip });
                                    return;
                                }

                                request.AuthCode = _easyIntegrator.TransFields.ApprovalNumber;
                            }
                        }
                    }
                    break;
                case TransTypes.CreditAuth:
                    request.TenderType = request.ParseTenderType(ParseTenderType.Credit);
                    request.TransType = request.ParseTransType("AUTH");
                    break;
                // Returns carry no tip amount.
                case TransTypes.CreditReturn:
                    request.TenderType = request.ParseTenderType(ParseTenderType.Credit);
                    request.TransType = request.ParseTransType(ParseTransType.RETURN);
                    request.TipAmt = string.Empty;
                    break;
                // The original comes either straight from a DT reference or from the store, plus
                // the device record when there is no global UID. That record must match the stored
                // amount, last four digits, device reference and batch before the void is sent
                // with an empty amount.
                case TransTypes.Void:
                    SendNotification("Voiding Transaction");

                    request.TenderType = request.ParseTenderType(ParseTenderType.Credit);
                    request.TransType = request.ParseTransType(ParseTransType.VOID);
                    request.TipAmt = string.Empty;

                    var voidTransactionFound = true;

                    // This check also runs for DT references, so they need text on both sides of a
                    // '-'.
                    if (!TryParseTransactionReference(out transRefNum, out transSerial)) return;
                    if (_easyIntegrator.TransFields.UniqueTransRef.StartsWith("DT"))
                    {
                        originalTransReport = new ReportResponse();
                        var transRefParts = _easyIntegrator.TransFields.UniqueTransRef.Split('-');
                        if (transRefParts.Length < 2)
                        {
                            MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Invalid DT Transaction Reference", MerchantId = _mid });
                            return;
                        }
                        
                        // A DT void uses the reference parts directly, with no store or device
                        // lookup.
                        originalTransReport.AuthCode = transRefParts[0].Substring(2).Trim();
                        request.AuthCode = originalTransReport.AuthCode;
                        originalTransReport.RefNum = transRefParts[1].Trim();
                        request.OrigRefNum = originalTransReport.RefNum;
                    }
                    else
                    {
                        originalTransaction = GetTransactionFromTsl();
                        if (originalTransaction == null)
                            return;

                        globalUID = originalTransaction.PaxGlobalUID;
                        _hasGlobalUID = !string.IsNullOrEmpty(globalUID);
                        // Without a global UID the device record is fetched, possibly from another
                        // terminal address, and checked against the store; with one, the device
                        // locates the original from the UID and these checks are skipped.
                        if (!_hasGlobalUID)
                        {
                            originalTransReport = GetOriginalTransactionWithIpAddress(transRefNum, transSerial, originalTransaction.DeviceIPAddress);
                            if (originalTransReport == null)
                                return;

                            if (originalTransReport.ResultCode != "000000")
                            {
                                MessageBus.Send(new PosLinkPaymentResponse()
                                {
                                    ResultCode = originalTransReport.ResultCode,
                                    ResultTxt = $"{originalTransReport.ResultTxt}-PAX",
                                    MerchantId = _mid,
                                    IPAddress = _ip
                                });
                                return;
                            }

                            // The record's amount is in cents while the store holds currency
                            // units. Example: "2550" matches AmountProcessed 25.50; an unparsable
                            // amount fails the match.
                            if (!(decimal.TryParse(originalTransReport.ApprovedAmount, out decimal totalTransAmount) &&
                                  originalTransaction.AmountProcessed == totalTransAmount / 100))
                            {
                                voidTransactionFound = false;
                            }
                            // An empty masked number in the device record skips this check.
                            if (!string.IsNullOrWhiteSpace(originalTransReport.BogusAccountNum) &&
                                originalTransReport.BogusAccountNum.Last(4) !=
                                originalTransaction.MaskedAccount.Last(4))
                            {
                                voidTransactionFound = false;
                            }

                            // The store's UniqueTransId is cut at '|' and then at '-', and its
                            // second part must equal the record's RefNum. Example: "X1 - 45|TA_x"
                            // gives "45".
                            var uniqueTransIdParts =
                                originalTransaction.UniqueTransId.Split('|')[0].Split('-');
                            var deviceTransId = uniqueTransIdParts.Count() > 1 ? uniqueTransIdParts[1].Trim() : "";
                            if (originalTransReport.RefNum != deviceTransId)
                            {
                                voidTransactionFound = false;
                            }
                            // The batch is compared only when the device record has one.
                            if (!string.IsNullOrEmpty(originalTransReport.BatchNum) &&
                                originalTransReport.BatchNum != originalTransaction.DeviceBatchNumber)
                            {
                                voidTransactionFound = false;
                            }
                        }

                        if (voidTransactionFound)
                        {
                            // An original stored as debit is voided with debit tender.
                            if (Trans.isDebit(originalTransaction.TransactionType) && !_easyIntegrator.TransFields.UniqueTransRef.StartsWith("DT"))
                                request.TenderType = request.ParseTenderType(ParseTenderType.Debit);

                            // This label is shown before the void request goes to the device.
                            SendNotification("Void Complete");

                            if (_hasGlobalUID)
                                request.ExtData += $"<{XmlTags.GlobalUID}>{globalUID}</{XmlTags.GlobalUID}>";
                            else
                                request.OrigRefNum = originalTransReport.RefNum;

                            request.Amount = string.Empty; // Must send amount as empty.
                        }
                        else
                        {
                            SendNotification("Void Failed");
                            MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Could not find a matching transaction.", MerchantId = _mid, IPAddress = _ip });
                            return;
                        }
                    }

                    // Voids are reported to the host as token transactions.
                    isTokenTransaction = true;
                    break;
                // Adjusts the tip with ADJUST. The amount sent is the new total minus the original
                // amount without its tip, after the original has been found and checked on the
                // device.
                case TransTypes.CreditAddTip:
                    if (!TryParseTransactionReference(out transRefNum, out transSerial)) return;

                    // With UseShortToken the store supplies the original and its global UID;
                    // without it originalTransaction stays null and the lookup relies on the
                    // device reference alone.
                    if (originalTransaction == null && UseShortToken)
                    {
                        originalTransaction = GetTransactionFromTsl();
                        if (originalTransaction == null)
                            return;
                    }

                    globalUID = originalTransaction?.PaxGlobalUID;
                    _hasGlobalUID = !string.IsNullOrEmpty(globalUID);

                    request.TenderType = request.ParseTenderType(ParseTenderType.Credit);
                    request.TransType = request.ParseTransType("ADJUST");

                    // DT references are looked up by a zero-amount payment request
                    // (GetDTOriginalTransaction); others by report, by global UID when one exists.
                    // A lookup on another address also moves _ip there.
                    originalTransReport = _easyIntegrator.TransFields.UniqueTransRef.StartsWith("DT") ? GetOriginalTransaction() : GetOriginalTransactionWithIpAddress(_hasGlobalUID ? globalUID : transRefNum, transSerial, originalTransaction?.DeviceIPAddress, _hasGlobalUID);
                    if (originalTransReport == null || originalTransReport.ResultCode != "000000")
                    {
                        var message = string.IsNullOrWhiteSpace(_primaryError) ? "Transaction not found on device." : _primaryError;
                        // This only adds a log line; the reply sent below is the same either way.
                        if (!UseShortToken)
                        {
                            MessageBus.Send(new LogMessage() { Text = "Attaching BRITETEC error code 268" });
                        }

                        MessageBus.Send(new PosLinkPaymentResponse()
                        {
                            ResultCode = originalTransReport != null ? originalTransReport.ResultCode : string.Empty,
                            ResultTxt = (originalTransReport != null && !string.IsNullOrWhiteSpace(originalTransReport.ResultTxt)) ?
                                originalTransReport.ResultTxt + "-PAX" :
                                message,
                            ExtData = string.Empty,
                            MerchantId = _mid,
                            IPAddress = _ip
                        });
                        return;
                    }

                    // Without a global UID, the device record must match the stored last four
                    // digits and amount. If the amount differs but equals the requested new total,
                    // the tip is already applied and the record is reported instead of sending
                    // ADJUST again. Example: stored 20.00, requested 23.00 and record "2300"
                    // report the record.
                    if (!_hasGlobalUID)
                    {
                        var transactionFound = true;
                        var transFailDesc = string.Empty;
                        if (!_easyIntegrator.TransFields.UniqueTransRef.StartsWith("DT"))
                        {
                            if (!string.IsNullOrWhiteSpace(originalTransReport.BogusAccountNum) && originalTransReport.BogusAccountNum != originalTransaction.MaskedAccount.LastFourCharacters())
                            {
                                transactionFound = false;
                                transFailDesc = $"Transaction not found. Last 4 do not match: {originalTransaction.MaskedAccount.LastFourCharacters()} vs {originalTransReport.BogusAccountNum}";
                            }
                            else if (originalTransReport.ApprovedAmount != ((int)(originalTransaction.AmountProcessed * 100)).ToString())
                            {
                                decimal.TryParse(originalTransReport.ApprovedAmount, out decimal amountProcessed);
                                if (originalTransReport.ApprovedAmount != ((int)(_easyIntegrator.TransFields.AmountTotal * 100)).ToString())
                                {
                                    transactionFound = false;
                                    transFailDesc = $"Transaction not found. Amounts do not match: {originalTransaction.AmountProcessed} vs {amountProcessed / 100}";
                                }
                                else
                                {
                                    MessageBus.Send(new PosLinkPaymentResponse()
                                    {
                                        ApprovedAmount = originalTransReport.ApprovedAmount,
                                        AuthCode = originalTransReport.AuthCode,
                                        BogusAccountNum = originalTransReport.BogusAccountNum,
                                        CardType = originalTransReport.CardType,
                                        CvResponse = originalTransReport.CvResponse,
                                        ExtData = originalTransReport.ExtData,
                                        ExtraBalance = originalTransReport.ExtraBalance,
                                        HostCode = originalTransReport.HostCode,
                                        HostResponse = originalTransReport.HostResponse,
                                        Message = originalTransReport.Message,
                                        RefNum = $"{_serialNumber} - {originalTransReport.RefNum}",
                                        RemainingBalance = originalTransReport.RemainingBalance,
                                        ResultCode = originalTransReport.ResultCode,
                                        ResultTxt = originalTransReport.ResultTxt,
                                        Timestamp = originalTransReport.Timestamp,
                                        Signature = _signature,
                                        MerchantId = _mid,
                                        UseShortToken = UseShortToken,
                                        IPAddress = _ip
                                    });
                                    return;
                                }
                            }
                        }

                        if (!transactionFound)
                        {
                            MessageBus.Send(new PosLinkPaymentResponse()
                            {
                                ResultCode = originalTransReport.ResultCode,
                                ResultTxt = transFailDesc,
                                ExtData = string.Empty,
                                MerchantId = _mid,
                                IPAddress = _ip
                            });
                            return;
                        }
                    }

                    isTokenTransaction = true;

                    // The tip already on the original is read from its ExtData, in cents.
                    var tempExt = StaticMethods.ParseExtData(originalTransReport.ExtData);

                    if (_hasGlobalUID)
                        request.ExtData += $"<{XmlTags.GlobalUID}>{globalUID}</{XmlTags.GlobalUID}>";
                    else
                        request.OrigRefNum = originalTransReport.RefNum;

                    request.AuthCode = originalTransReport.AuthCode.Trim();
                    request.TipAmt = null;
                    request.TaxAmt = null;
                    // Example: requested total 23.00 and original "2100" that includes a 100-cent
                    // tip give 2300 - (2100 - 100) = 300, formatted "300" with no decimals.
                    request.Amount = ((_easyIntegrator.TransFields.AmountTotal * 100) - ((string.IsNullOrWhiteSpace(originalTransReport.ApprovedAmount) ? 0 : decimal.Parse(originalTransReport.ApprovedAmount)) - tempExt.TipAmount)).ToString("F0");

                    break;
                // DoCreditSaveCardTrans sends and reports on its own, so nothing below runs for
                // save-card.
                case TransTypes.CreditSaveCard:
                    DoCreditSaveCardTrans(request);
                    return;
                // DoTransaction routes gift types to GetCard, so this branch is reached only when
                // this method is called directly; tender and type then become -1.
                case TransTypes.GiftAddValue:
                case TransTypes.GiftBalance:
                case TransTypes.GiftClose:
                case TransTypes.GiftRedeem:
                case TransTypes.GiftRedeemMax:
                case TransTypes.GiftVoid:
                case TransTypes.GiftVoidAddValue:
                case TransTypes.GiftVoidRedeem:
                    request.TransType = request.TenderType = -1;
                    break;
            }

            // A tip prompt is added only to sales when the host allows tip changes.
            if (_easyIntegrator.ConfigFields.AllowModifyTip &&
                (_easyIntegrator.TransFields.TransType.Equals(TransTypes.CreditSale) ||
                _easyIntegrator.TransFields.TransType.Equals(TransTypes.DebitSale)) &&
                !Trans.isReturn(_easyIntegrator.TransFields.TransType))
                request.ExtData += $"<{XmlTags.TipRequest}>1</{XmlTags.TipRequest}>";

            // Forces, voids and add-tips are left out because the force branch adds its own tag
            // and the others refer to an existing record.
            if (_tokenMethod == TRANSARMOR_TOKEN_METHOD &&
                !Trans.isVoid(_easyIntegrator.TransFields.TransType) &&
                !Trans.isAddTip(_easyIntegrator.TransFields.TransType) &&
                _easyIntegrator.TransFields.TransType != TransTypes.CreditForce)
                request.ExtData += $"<{XmlTags.TokenRequest}>1</{XmlTags.TokenRequest}>";

            // Keyed account data is sent only with both account and expiry present and manual
            // entry allowed.
            if (AllowManualEntry &&
                !string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.AccountData) &&
                !string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.AccountExpirationDate))
            {
                request.ExtData +=
                    $"<{XmlTags.Account}>{_easyIntegrator.TransFields.AccountData}</{XmlTags.Account}><{XmlTags.ExpDate}>{_easyIntegrator.TransFields.AccountExpirationDate}</{XmlTags.ExpDate}>";
            }

            // Level 2 data goes with non-debit types, with fixed defaults for an empty customer
            // code or order number. A tax of 0 or less sends TaxExempt 1 and no TaxAmt. Example:
            // Level2Tax 1.25 sends TaxExempt 0 and TaxAmt "125".
            if (_easyIntegrator.ConfigFields.UseLevel2 && !Trans.isDebit(_easyIntegrator.TransFields.TransType))
            {
                bool taxExempt = _easyIntegrator.TransFields.Level2Tax <= 0;
                var customerCode = string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.Level2CustomerCode) ? "1234" : _easyIntegrator.TransFields.Level2CustomerCode;
                request.ExtData += $"<{XmlTags.CustomerCode}>{customerCode}</{XmlTags.CustomerCode}>";
                request.PONum = string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.Level2OrderNumber) ? "0001" : _easyIntegrator.TransFields.Level2OrderNumber;
                request.ExtData += $"<TaxExempt>{(taxExempt ? 1 : 0)}</TaxExempt>";

                if (!taxExempt)
                    request.TaxAmt = ((int)(_easyIntegrator.TransFields.Level2Tax * 100)).ToString();

                // Required setting for some PAX devices
                request.ExtData += $"<{XmlTags.MerchantTaxID}>0</{XmlTags.MerchantTaxID}>";
                request.ExtData += $"<{XmlTags.DestinationZipCode}>00000</{XmlTags.DestinationZipCode}>";
                request.ExtData += $"<{XmlTags.ProductDescription}>0</{XmlTags.ProductDescription}>";
            }

            // Returns, voids and forces send no address. Add-tip sends CVV and street but an empty
            // zip, and other types send zip and street reduced by the two digit helpers to five
            // characters.
            if (Trans.isReturn(_easyIntegrator.TransFields.TransType) ||
                Trans.isVoid(_easyIntegrator.TransFields.TransType) ||
                _easyIntegrator.TransFields.TransType == TransTypes.CreditForce)
                request.Street = request.Zip = string.Empty;
            else
            {
                if (_easyIntegrator.TransFields.TransType == TransTypes.CreditAddTip)
                    request.Zip = string.Empty;
                else
                    request.Zip = _easyIntegrator.TransFields.BillingZip.GetDigitsWithPadding(5);

                request.ExtData += $"<{XmlTags.CVV}>{_easyIntegrator.TransFields.CVVNumber}</{XmlTags.CVV}>";
                request.Street = _easyIntegrator.TransFields.BillingStreetAddress.GetFirstContiguousDigitsFromString(5);
            }

            // Each FSA category with a positive amount becomes "Name,cents", and the entries are
            // joined with '|'. Example: HealthCare 10.00 and Rx 4.50 give
            // "FSA:HealthCare,1000|Rx,450".
            var fsaStrings = FormFsaString();
            var fsaTransaction = false;
            if (fsaStrings.Any())
            {
                // No need to check if FSA is enabled because Transaction panel won't initiate this
                request.ExtData += $"<PassthruData>FSA:{string.Join("|", fsaStrings)}</PassthruData>";
                fsaTransaction = true;
            }

            // From here until the reply is handled, SoftwareCancel reports that cancel is not
            // allowed.
            _isProcessing = true;

            // A retry after a failed swipe keeps its retry message instead of this waiting label.
            if (!_retrySwipe)
                MessageBus.Send(new UpdateProgressLabel() { Text = "Processing on Terminal: Waiting for Customer", IsWaitingMessage = true });

            ProcessTransResult result = null;
            PaymentResponse response = null;
            try
            {
                result = ProcessPaymentRequest(request, out response);
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage() { Text = $"Exception in _posLink.ProcessTrans - {ex}" });
            }

            // Send complete to cancel ui thread in case of timeout
            MessageBus.Send(new TransactionComplete() { gotResult = true });
            // The address used, which a lookup on another terminal may have changed, is stored
            // with the result.
            if (!string.IsNullOrWhiteSpace(_ip))
                _easyIntegrator.ResultsFields.DeviceIPAddress = _ip;
            // The declined path and the end of the method set cancel back to true; the early
            // returns in between leave it false.
            _easyIntegrator.AllowSoftwareCancel = false;
            if (result == null) return;
            if (result.Code == ProcessTransResultCode.OK)
            {
                if (response == null)
                    return;

                // Only logs an approval whose result text is not OK; handling continues normally.
                if (!response.ResultTxt.Equals(OK_RESPONSE) && response.Message.Equals("APPROVED"))
                {
                    var responseData = $"ResultText: {response.ResultTxt}, ResultCode: {response.ResultCode}, Message: {response.Message}, HostCode: {response.HostCode}, " +
                        $"HostResponse: {response.HostResponse}, ExtData: {response.ExtData}";
                    MessageBus.Send(new LogMessage() { Text = $"ResultStatus is false but ResultMessage is APPROVED. Logging response information - {responseData}" });
                }

                // For an FSA payment, code 100003 clears the FSA split and runs the whole
                // transaction again without it, then re-reads _initialTransRef; the nested call
                // sends its own response.
                if (fsaTransaction && response.ResultCode == "100003")
                {
                    _easyIntegrator.FsaTransFields.Clear();

                    DoSemiIntegratedTransaction();
                    _initialTransRef = GetInitialTransactionRef();
                    return;
                }

                // Every non-000000 code is handled here and ends with a reply, a retry message,
                // recovery, or nothing when the cancel is ignored.
                if (response.ResultCode != "000000")
                {
                    bool duplicatePaxTransaction = false;
                    // A cancel caused by AbortCurrent sends only TransactionComplete; the host
                    // gets no payment response from here.
                    if (_ignoreCancel)
                    {
                        MessageBus.Send(new TransactionComplete() { gotResult = true });
                        return;
                    }

                    // If duplicate message. Assume duplicate is valid, verify and continue transaction.
                    if (response.ResultCode.Equals("100011"))
                    {
                        duplicatePaxTransaction = true;
                        // For a duplicate credit without an original record, a signature is still
                        // captured and sent with the declined reply.
                        if (RequestSignatureCapture &&
                            Trans.isCredit(_easyIntegrator.TransFields.TransType) &&
                            originalTransReport == null)
                        {
                            _easyIntegrator.AllowSoftwareCancel = true;
                            _signature = GetSignature();
                            // This loop retries every two seconds while the device takes a
                            // signature that is not valid. It ends when the customer declines or
                            // the device is inactive, which give null or an empty signature.
                            while (!string.IsNullOrEmpty(_signature) && !StaticMethods.IsValidSignature(_signature))
                            {
                                Thread.Sleep(2000);
                                _signature = GetSignature();
                            }
                        }
                    }
                    if (response.ResultCode == "100019")
                    {
                        // Failed swipe read
                        MessageBus.Send(new UpdateProgressLabel() { Text = "Unable to read card. Please have customer try again." });
                        _retrySwipe = true;
                        MessageBus.Send(new ReactivateOnPaxDeviceSwipeError());
                        return;
                    }
                    // Code 100023 hands over to RecoverLastTransaction, which reads the record at
                    // _initialTransRef + 1 and reports it when amount and reference match.
                    if (response.ResultCode.Equals("100023"))
                    {
                        RecoverLastTransaction(_initialTransRef + 1, originalTransReport, isTokenTransaction);
                        return;
                    }
                    // Any decline that reaches here ends the swipe-retry state.
                    _retrySwipe = false;

                    // An "ALREADY VOIDED" reply is answered with the original record's amounts and
                    // references, marked as a token transaction.
                    if (response.ResultTxt.Equals("ALREADY VOIDED"))
                    {
                        if (originalTransReport == null)
                            originalTransReport = GetOriginalTransactionWithIpAddress(transRefNum, transSerial, _ip);
                        // A failed lookup has already answered the host with its error.
                        if (originalTransReport == null)
                            return;

                        var originalExtData = StaticMethods.ParseExtData(originalTransReport.ExtData);

                        MessageBus.Send(new PosLinkPaymentResponse()
                        {
                            ApprovedAmount = originalTransReport.ApprovedAmount,
                            AuthCode = originalTransReport.AuthCode,
                            AvsResponse = response.AvsResponse,
                            BogusAccountNum = originalTransReport.BogusAccountNum,
                            CardType = originalTransReport.CardType,
                            CvResponse = originalTransReport.CvResponse,
                            ExtData = originalTransReport.ExtData,
                            ExtraBalance = originalTransReport.ExtraBalance,
                            HostCode = originalTransReport.HostCode,
                            HostResponse = originalTransReport.HostResponse,
                            Message = response.Message + (!string.IsNullOrEmpty(response.Message) ? "-PAX" : string.Empty),
                            RawResponse = response.RawResponse,
                            RefNum = UseShortToken ? originalTransReport.RefNum : $"DT{originalTransReport.AuthCode} - {originalTransReport.RefNum}",
                            RemainingBalance = originalTransReport.RemainingBalance,
                            RequestedAmount = response.RequestedAmount,
                            ResultCode = originalTransReport.ResultCode,
                            ResultTxt = response.ResultTxt + "-PAX",
                            Timestamp = originalTransReport.Timestamp,
                            Signature = _signature,
                            MerchantId = _mid,
                            IsTokenTransaction = true,
                            TokenSaved = !string.IsNullOrEmpty(originalExtData.Token),
                            IPAddress = _ip,
                            UseShortToken = UseShortToken
                        });
                        return;
                    }

                    // With short tokens RefNum here is the bare device reference, whereas the
                    // approved path below prefixes the serial.
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        ApprovedAmount = response.ApprovedAmount,
                        AuthCode = response.AuthCode,
                        AvsResponse = response.AvsResponse,
                        BogusAccountNum = response.BogusAccountNum,
                        CardType = response.CardType,
                        CvResponse = response.CvResponse,
                        ExtData = response.ExtData,
                        ExtraBalance = response.ExtraBalance,
                        HostCode = response.HostCode,
                        HostResponse = response.HostResponse,
                        Message = response.Message + (!string.IsNullOrEmpty(response.Message) ? "-PAX" : string.Empty),
                        RawResponse = response.RawResponse,
                        RefNum = UseShortToken ? response.RefNum : $"DT{response.AuthCode} - {response.RefNum}",
                        RemainingBalance = response.RemainingBalance,
                        RequestedAmount = response.RequestedAmount,
                        ResultCode = response.ResultCode,
                        ResultTxt = response.ResultTxt + "-PAX",
                        Timestamp = response.Timestamp,
                        Signature = _signature,
                        MerchantId = _mid,
                        UseShortToken = UseShortToken,
                        DeviceBatchNumber = StaticMethods.ParseExtData(response.ExtData).BatchNum,
                        DuplicateTransaction = duplicatePaxTransaction,
                        IPAddress = _ip
                    });

                    _easyIntegrator.AllowSoftwareCancel = true;
                    _isProcessing = false;
                    return;
                }
                // Approved path: from here the reply is enriched from ExtData, the original record
                // and the store before it is reported.
                _retrySwipe = false;

                MessageBus.Send(new DisableManualInput());
                var extData = StaticMethods.ParseExtData(response.ExtData);
                // A serial in ExtData replaces the stored one and stops reset() from re-reading it
                // with INIT.
                if (!string.IsNullOrEmpty(extData.SN))
                {
                    _serialNumberInExtData = true;
                    _serialNumber = extData.SN;
                    if (_easyIntegrator?.SerialNumberDeviceInfo != null)
                        _easyIntegrator.SerialNumberDeviceInfo.SerialNumber = _serialNumber;
                }

                // When the reply has no card holder name, it is taken from the original record or
                // the store, written into ExtData as PLNameOnCard, and an IgnoreSignatureOnce
                // message is sent.
                if (string.IsNullOrWhiteSpace(extData.BillingName) && (originalTransReport != null || originalTransaction != null))
                {
                    var billingName = (originalTransReport != null) ?
                        StaticMethods.ParseExtData(originalTransReport?.ExtData).BillingName :
                        originalTransaction.BillingName;
                    response.ExtData = StaticMethods.ModifyExtData(response.ExtData, "PLNameOnCard", billingName);
                    MessageBus.Send(new IgnoreSignatureOnce());
                }

                // After approval, a signature is fetched for credit types whose CVM is 0, 6, 7 or
                // -1 and that have no original device record.
                if (RequestSignatureCapture &&
                    Trans.isCredit(_easyIntegrator.TransFields.TransType) &&
                    (extData.CVM == 0 || extData.CVM == 7 || extData.CVM == 6 || extData.CVM == -1) &&
                    originalTransReport == null)
                {
                    MessageBus.Send(new RemoveCancelButtonHack());
                    // The file is fetched only when the reply's signature status is "1"; otherwise
                    // _signature keeps any earlier value and the validity check below decides.
                    if (extData.SignatureStatusNum == "1")
                    {
                        _signature = RetrieveSignature();
                        // This loop retries every two seconds until the device returns a signature
                        // file, for at most the signature timeout; a signature still missing then
                        // is asked for again below.
                        var totalTimePassed = 0;
                        // Example: signatureTimeout 99 allows retries while up to 98000 ms have
                        // passed, 50 sleeps of 2 seconds in all, on top of each request's own
                        // timeout.
                        while (string.IsNullOrWhiteSpace(_signature) && totalTimePassed <= signatureTimeout * 1000)
                        {
                            MessageBus.Send(new PopAlertOnUiThread() { Message = "Please have customer remove card." });
                            Thread.Sleep(2000);
                            totalTimePassed += 2000;
                            _signature = RetrieveSignature();
                        }

                        MessageBus.Send(new CloseAlertWindow());
                    }

                    // A missing or invalid signature asks the host to capture it again.
                    if (!StaticMethods.IsValidSignature(_signature))
                    {
                        MessageBus.Send(new RedoSignature());
                    }
                }

                // A reply without a card type is resolved from the BIN locally, then through the
                // payment service, and last from the original record or store entry.
                var cardType = response.CardType;
                if (string.IsNullOrEmpty(cardType) &&
                    (!string.IsNullOrEmpty(extData.CardBin) ||
                    originalTransReport != null ||
                    originalTransaction != null))
                {
                    string parsedCardType = null;
                    parsedCardType = CardTypeParser.GetCardType(extData.CardBin, false);
                    if (string.IsNullOrEmpty(parsedCardType))
                    {
                        var paymentService = Kernel.Container.GetInstance<IPaymentServiceLayer>();
                        CardTypeInfo cardTypeInfo = paymentService.GetCardTypeInfo(extData.CardBin);
                        if (cardTypeInfo != null)
                        {
                            parsedCardType = cardTypeInfo.CardType;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(parsedCardType))
                    {
                        cardType = parsedCardType;
                    }
                    else
                    {
                        cardType = originalTransReport != null ? originalTransReport.CardType : originalTransaction?.AccountCardType;
                    }
                }

                // A reply without a masked account takes it from the original record, or else from
                // the store.
                if (string.IsNullOrEmpty(response.BogusAccountNum) && (originalTransReport != null || originalTransaction != null))
                {
                    response.BogusAccountNum = originalTransReport != null ? originalTransReport.BogusAccountNum : originalTransaction.MaskedAccount;
                }

                if (_easyIntegrator.TransFields.TransType == TransTypes.CreditSale && extData.EDCType == "DEBIT")
                {
                    _easyIntegrator.TransFields.TransType = TransTypes.DebitSale;
                }

                // Without a masked number, the last four characters of the token are used.
                // Example: token "ab9876" gives "9876".
                var bogusAccountNum = response.BogusAccountNum;
                var token = extData.Token;
                if (string.IsNullOrEmpty(bogusAccountNum) && !string.IsNullOrEmpty(token) && token.Length >= 4)
                {
                    bogusAccountNum = token.Substring(token.Length - 4);
                }

                // A force under token method 2 reports the original's auth token when one was
                // found.
                if (_easyIntegrator.TransFields.TransType == TransTypes.CreditForce && UseTransArmor)
                {
                    token = !string.IsNullOrWhiteSpace(authToken) ? authToken : token;
                }

                // A terminal clock more than 5 minutes off is reset, and " Time Adjusted" is
                // appended to the message.
                var isTimeAdjusted = CheckAndResetTerminalTime(response.Timestamp);
                // The approval number comes from the reply, then the original record, then the
                // store.
                var finalApprovalNumber = !string.IsNullOrWhiteSpace(response.AuthCode) ? response.AuthCode : originalTransReport != null ? originalTransReport.AuthCode : originalTransaction?.ApprovalNumberResult;
                // RefNum is "<serial> - <ref>" with short tokens and "DT<approval> - <ref>"
                // otherwise, the forms TryParseTransactionReference and the DT branches split
                // later. Example: serial "X1", ref "45", approval "123456" give "X1 - 45" or
                // "DT123456 - 45".
                MessageBus.Send(new PosLinkPaymentResponse()
                {
                    IsTokenTransaction = isTokenTransaction,
                    ApprovedAmount = response.ApprovedAmount,
                    AuthCode = finalApprovalNumber,
                    AvsResponse = response.AvsResponse,
                    BogusAccountNum = bogusAccountNum,
                    CardType = string.IsNullOrWhiteSpace(response.CardType) ? cardType : response.CardType,
                    CvResponse = response.CvResponse,
                    ExtData = response.ExtData,
                    ExtraBalance = response.ExtraBalance,
                    HostCode = response.HostCode,
                    HostResponse = response.HostResponse,
                    Message = response.Message + (!string.IsNullOrEmpty(response.Message) ? "-PAX" : string.Empty) + (isTimeAdjusted ? " Time Adjusted" : string.Empty),
                    RawResponse = response.RawResponse,
                    RefNum = UseShortToken ? $"{_serialNumber} - {response.RefNum}" : $"DT{finalApprovalNumber} - {response.RefNum}",
                    RemainingBalance = response.RemainingBalance,
                    RequestedAmount = response.RequestedAmount,
                    ResultCode = response.ResultCode,
                    ResultTxt = response.ResultTxt + "-PAX",
                    Timestamp = response.Timestamp,
                    Signature = _signature,
                    IsFsa = extData.ProgramType == 2,
                    DeviceBatchNumber = extData.BatchNum,
                    MerchantId = _mid,
                    TokenSaved = !string.IsNullOrEmpty(token),
                    UseShortToken = UseShortToken,
                    IPAddress = _ip,
                    PaxGlobalUID = extData.GlobalUID,
                });
            }
            else
            {
                MessageBus.Send(new LogMessage() { Text = $"Error processing transaction - CODE: {result.Code} Message: {result.Msg}" });
                // Connect and comm errors are reported as a communication error with code 100002,
                // and ErrorDetected is set. Pack and unknown errors go to RecoverLastTransaction,
                // and anything else cancels the transaction.
                if (result.Msg.ToLower().Contains(CONNECT_ERROR) || result.Msg.ToLower().Contains(COMM_ERROR) || result.Msg.ToLower().Contains(SEND_DATA_RECV_ACK_ERROR))
                {
                    ErrorDetected = true; // keeps the duplicate check, so the next transaction finds this one if it went through
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        ApprovedAmount = "0",
                        ResultTxt = "Device communication error.",
                        ResultCode = "100002",
                        MerchantId = _mid
                    });
                }
                else if (result.Msg.ToLower().Contains(PACK_ERROR) || result.Msg.ToLower().Contains(UNKNOWN_ERROR))
                {
                    RecoverLastTransaction(_initialTransRef + 1, originalTransReport, isTokenTransaction);
                }
                else
                    MessageBus.Send(new CancelTransaction());
            }

            _easyIntegrator.AllowSoftwareCancel = true;
            _isProcessing = false;
        }

        /// <summary>
        /// Sends the same request as GetTransaction; callers read the record afterwards from
        /// _posLink.ReportResponse.
        /// </summary>
        private ProcessTransResult RunLocalDetailsReport(string refNum)
        {
            var request = new ReportRequest();
            request.PaymentType = request.ParsePaymentType(ParsePaymentType.Unknown);
            request.EDCType = request.ParseEDCType(ParseEdcType.All);
            request.CardType = request.ParseCardType(string.Empty);
            request.TransType = request.ParseTransType(ReportType.LocalDetailReport);
            request.RefNum = refNum;
            return ProcessReportRequest(request);
        }

        /// <summary>
        /// Reads the device record at refNum after an interrupted payment. It reports the record as
        /// this transaction's result when its approved amount equals the total in cents and its ECR
        /// reference equals TransactionReference, or there is none. Otherwise the host gets a
        /// failure. Any exception sends a message asking to check with the processor.
        /// </summary>
        public void RecoverLastTransaction(int refNum, ReportResponse originalTransaction, bool isTokenTransaction)
        {
            try
            {
                MessageBus.Send(new LogMessage() { Text = "Attempting to recover the transaction from the device." });

                // Add-tip is recovered by RecoverTip from the original record instead of by
                // reference number.
                if (Trans.isAddTip(_easyIntegrator.TransFields.TransType))
                {
                    RecoverTip(originalTransaction);
                    return;
                }

                // Example: _initialTransRef -1 or -5 gives refNum 0 or -4 here and ends with a
                // failure reply.
                if (refNum <= 0)
                {
                    MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Transaction failed. Please try again.", MerchantId = _mid, IPAddress = _ip });
                    return;
                }

                var reportResult = RunLocalDetailsReport(refNum.ToString());
                if (reportResult.Code != ProcessTransResultCode.OK)
                {
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        ResultTxt = reportResult.Msg,
                        ResultCode = reportResult.Code.ToString(),
                        MerchantId = _mid,
                        IPAddress = _ip
                    });
                    return;
                }

                var response = _posLink.ReportResponse;
                decimal.TryParse(response?.ApprovedAmount, out var amount);
                // Example: total 25.50 needs ApprovedAmount 2550; the record's ECR reference must
                // equal TransactionReference, which ProcessPaymentRequest fills from _transRef
                // when it was empty.
                if (response != null &&
                    amount == _easyIntegrator.TransFields.AmountTotal * 100 &&
                    (string.IsNullOrEmpty(_easyIntegrator.TransFields.TransactionReference) ||
                    response.ECRRefNum.Equals(_easyIntegrator.TransFields.TransactionReference)))
                {
                    var extData = StaticMethods.ParseExtData(response.ExtData);
                    string approvedAmount = response.ApprovedAmount;

                    string bogusAccountNum = response.BogusAccountNum;
                    var token = extData.Token;
                    if (string.IsNullOrEmpty(bogusAccountNum) && !string.IsNullOrEmpty(token) && token.Length >= 4)
                    {
                        bogusAccountNum = token.Substring(token.Length - 4);
                    }

                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        IsTokenTransaction = isTokenTransaction,
                        ApprovedAmount = approvedAmount,
                        AuthCode = string.IsNullOrWhiteSpace(originalTransaction?.AuthCode) ? response.AuthCode : originalTransaction.AuthCode,
                        BogusAccountNum = bogusAccountNum,
                        CardType = response.CardType,
                        CvResponse = response.CvResponse,
                        ExtData = response.ExtData,
                        ExtraBalance = response.ExtraBalance,
                        HostCode = response.HostCode,
                        HostResponse = response.HostResponse,
                        Message = response.Message + (!string.IsNullOrEmpty(response.Message) ? "-PAX" : string.Empty),
                        RefNum = $"{_serialNumber} - {response.RefNum}",
                        RemainingBalance = response.RemainingBalance,
                        ResultCode = response.ResultCode,
                        ResultTxt = response.ResultTxt + "-PAX",
                        Timestamp = response.Timestamp,
                        Signature = _signature,
                        IsFsa = extData.ProgramType == 2,
                        DeviceBatchNumber = !string.IsNullOrEmpty(response.BatchNum) ? response.BatchNum : extData.BatchNum,
                        MerchantId = _mid,
                        TokenSaved = !string.IsNullOrEmpty(token),
                        IPAddress = _ip
                    });
                }
                else
                    MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Transaction failed. Please try again.", MerchantId = _mid, IPAddress = _ip });
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage() { Text = $"Error in Mt30S.RecoverLastTransaction: {ex.Message}" });
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Something went wrong. Please check with your processor to verify if the transaction went through.", MerchantId = _mid, IPAddress = _ip });
            }
        }

        /// <summary>
        /// Re-reads the original on the device and reports it only when its auth code matches the
        /// store and its approved amount differs from the stored amount. An unchanged amount counts
        /// as a failed adjustment.
        /// </summary>
        private void RecoverTip(ReportResponse originalTransaction)
        {
            try
            {
                var transaction = _tslClass.GetTransaction(_easyIntegrator.TransFields.OriginalUniqueTransRef);
                // A store miss makes transaction null, and the exception that follows is caught
                // below with the generic failure reply.
                _easyIntegrator.TransFields.UniqueTransRef = transaction.UniqueTransId;

                var reportResult = RunLocalDetailsReport(originalTransaction.RefNum);
                if (reportResult.Code != ProcessTransResultCode.OK)
                {
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        ResultTxt = reportResult.Msg,
                        ResultCode = reportResult.Code.ToString(),
                        MerchantId = _mid,
                        IPAddress = _ip
                    });
                    return;
                }

                var response = _posLink.ReportResponse;
                decimal.TryParse(response?.ApprovedAmount, out var approvedAmount);
                // Example: stored 20.00 and device "2000" fail; device "2300" succeeds and is
                // reported with a serial-prefixed RefNum.
                if (response == null || !response.AuthCode.Equals(transaction.ApprovalNumberResult) || approvedAmount / 100 == transaction.AmountProcessed)
                {
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        ResultTxt = "CreditAddTip failed. Please try again.",
                        MerchantId = _mid,
                        IPAddress = _ip
                    });
                }
                else
                {
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        IsTokenTransaction = true,
                        ApprovedAmount = response.ApprovedAmount,
                        AuthCode = response.AuthCode,
                        BogusAccountNum = response.BogusAccountNum,
                        CardType = response.CardType,
                        CvResponse = response.CvResponse,
                        ExtData = response.ExtData,
                        ExtraBalance = response.ExtraBalance,
                        HostCode = response.HostCode,
                        HostResponse = response.HostResponse,
                        Message = response.Message,
                        RefNum = $"{_serialNumber} - {response.RefNum}",
                        ResultCode = response.ResultCode,
                        ResultTxt = response.ResultTxt + "-PAX",
                        DeviceBatchNumber = response.BatchNum,
                        MerchantId = _mid,
                        IPAddress = _ip
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage() { Text = $"Error in Mt30S.RecoverTip: {ex.Message}" });
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Something went wrong. Please check with your processor to verify if the transaction went through.", MerchantId = _mid, IPAddress = _ip });
            }
        }

        /// <summary>
        /// Parses the device timestamp and, when it differs from the local clock by more than 5
        /// minutes either way, sets the device "dateTime" variable to local time and returns true.
        /// Example: a device 7 minutes behind is reset; 4 minutes is left alone; an unparsable
        /// timestamp changes nothing.
        /// </summary>
        public bool CheckAndResetTerminalTime(string terminalTime)
        {
            var result = DateTime.TryParseExact(terminalTime, "yyyyMMddHHmmss", null, DateTimeStyles.None, out DateTime deviceTime);
            var computerTime = DateTime.Now;
            if (result && Math.Abs(computerTime.Subtract(deviceTime).TotalMinutes) > 5)
            {
                SetVariable("dateTime", computerTime.ToString("yyyyMMddHHmmss"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs the DupCheck setting and a nonzero host ScreenNumber.
        /// </summary>
        public bool ShouldCheckForDuplicate()
        {
            return DupCheckEnabled && _easyIntegrator.ConfigFields.ScreenNumber != 0;
        }

        /// <summary>
        /// Categories appear in a fixed order, and those with zero or negative amounts are left
        /// out, so an empty list means no FSA data; the int casts drop fractions of a cent.
        /// </summary>
        private List<string> FormFsaString()
        {
            var fsaList = new List<string>();
            if (_easyIntegrator.FsaTransFields.HealthCareAmount > 0.0M)
            {
                fsaList.Add(string.Format("HealthCare,{0}", (int)(_easyIntegrator.FsaTransFields.HealthCareAmount * 100)));
            }
            if (_easyIntegrator.FsaTransFields.ClinicalAmount > 0.00M)
            {
                fsaList.Add(string.Format("Clinical,{0}", (int)(_easyIntegrator.FsaTransFields.ClinicalAmount * 100)));
            }
            if (_easyIntegrator.FsaTransFields.DentalAmount > 0.00M)
            {
                fsaList.Add(string.Format("Dental,{0}", (int)(_easyIntegrator.FsaTransFields.DentalAmount * 100)));
            }
            if (_easyIntegrator.FsaTransFields.CopayAmount > 0.00M)
            {
                fsaList.Add(string.Format("CoPay,{0}", (int)(_easyIntegrator.FsaTransFields.CopayAmount * 100)));
            }
            if (_easyIntegrator.FsaTransFields.RxAmount > 0.00M)
            {
                fsaList.Add(string.Format("Rx,{0}", (int)(_easyIntegrator.FsaTransFields.RxAmount * 100)));
            }
            if (_easyIntegrator.FsaTransFields.VisionAmount > 0.00M)
            {
                fsaList.Add(string.Format("Vision,{0}", (int)(_easyIntegrator.FsaTransFields.VisionAmount * 100)));
            }

            return fsaList;
        }

        /// <summary>
        /// Local detail report filtered by device reference; GetInitialTransactionRef sends an
        /// empty reference to read TotalRecord.
        /// </summary>
        private ProcessTransResult GetTransaction(string transId)
        {
            var request = new ReportRequest();
            request.PaymentType = request.ParsePaymentType(ParsePaymentType.Unknown);
            request.EDCType = request.ParseEDCType(ParseEdcType.All);
            request.CardType = request.ParseCardType(string.Empty);
            request.TransType = request.ParseTransType(ReportType.LocalDetailReport);
            request.RefNum = transId;
            return ProcessReportRequest(request);
        }

        /// <summary>
        /// Same report, keyed by the global UID in ExtData instead of RefNum.
        /// </summary>
        private ProcessTransResult GetTransactionFromGlobalUID(string globalUID)
        {
            var request = new ReportRequest();
            request.PaymentType = request.ParsePaymentType(ParsePaymentType.Unknown);
            request.EDCType = request.ParseEDCType(ParseEdcType.All);
            request.CardType = request.ParseCardType(string.Empty);
            request.TransType = request.ParseTransType(ReportType.LocalDetailReport);
            request.ExtData += $"<{XmlTags.GlobalUID}>{globalUID}</{XmlTags.GlobalUID}>";
            return ProcessReportRequest(request);
        }

        /// <summary>
        /// Splits the reference like TryParseTransactionReference but also requires the serial to
        /// equal this device's serial; DT references go to GetDTOriginalTransaction. Every failure
        /// answers the host and returns null.
        /// </summary>
        private ReportResponse GetOriginalTransaction()
        {
            if (_easyIntegrator.TransFields.UniqueTransRef.StartsWith("DT")) return GetDTOriginalTransaction();

            var idParts = Trans.isVoid(_easyIntegrator.TransFields.TransType) ||
                          Trans.isAddTip(_easyIntegrator.TransFields.TransType) ?
                _easyIntegrator.TransFields.UniqueTransRef.Split('-') :
                _easyIntegrator.TransFields.ApprovalNumber.Split('-');
            if (idParts.Length < 2)
            {
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = _primaryError = "Invalid Transaction Reference", MerchantId = _mid });
                return null;
            }

            var transSerial = idParts[0].Trim();
            var transRefNum = idParts[1].Trim();
            if (!transSerial.Equals(_serialNumber))
            {
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = _primaryError = $"Wrong Terminal: {transSerial}.", MerchantId = _mid });
                return null;
            }

            var result = GetTransaction(transRefNum);
            if (result.Code != ProcessTransResultCode.OK)
            {
                _primaryError = "Device Error in Mt30S.cs";
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = result.Msg, ResultCode = result.Code.ToString(), MerchantId = _mid });
                return null;
            }

            return _posLink.ReportResponse;
        }

        /// <summary>
        /// When the original was taken at another address, points _settings and POSLink there,
        /// skips the serial check, and leaves _ip at that address. Later requests and reported
        /// IPAddress values then use it.
        /// </summary>
        private ReportResponse GetOriginalTransactionWithIpAddress(string transId, string transSerial, string ipAddress, bool useGlobalUID = false)
        {
            ReportResponse result = null;
            if (string.IsNullOrWhiteSpace(ipAddress) || string.Equals(ipAddress, _ip))
                result = GetOriginalTransaction(transId, transSerial, useGlobalUID);
            else
            {
                _settings.DestIP = ipAddress;
                _posLink.CommSetting = _settings;
                result = GetOriginalTransaction(transId, transSerial, useGlobalUID, false);
                _ip = ipAddress;
            }
            return result;
        }
        
        /// <summary>
        /// With UseSerialNumber false the serial is not compared, which lets records from another
        /// terminal address be read.
        /// </summary>
        private ReportResponse GetOriginalTransaction(string transId, string transSerial, bool useGlobalUID, bool UseSerialNumber = true)
        {
            if (UseSerialNumber && !transSerial.Equals(_serialNumber))
            {
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = _primaryError = $"Wrong Terminal: {transSerial}.", MerchantId = _mid });
                return null;
            }

            var result = useGlobalUID ? GetTransactionFromGlobalUID(transId) : GetTransaction(transId);
            if (result.Code != ProcessTransResultCode.OK)
            {
                _primaryError = "Device Error: 354";
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = result.Msg, ResultCode = result.Code.ToString(), MerchantId = _mid });
                return null;
            }
            return _posLink.ReportResponse;
        }

        /// <summary>
        /// Parses "DT&lt;auth&gt; - &lt;ref&gt;" and sends a payment request with amount "0",
        /// tender 1 and type 10 carrying OrigRefNum and AuthCode. The reply's amount, result code
        /// and ExtData are wrapped in a ReportResponse for the add-tip checks.
        /// </summary>
        private ReportResponse GetDTOriginalTransaction()
        {
            var idParts = _easyIntegrator.TransFields.UniqueTransRef.Split('-');
            if (idParts.Length < 2)
            {
                MessageBus.Send(new PosLinkPaymentResponse() { ResultTxt = "Invalid DT Transaction Reference", MerchantId = _mid });
                return null;
            }

            var transId = idParts[0].Trim().Substring(2);
            var transRefNum = idParts[1].Trim();
            var request = new PaymentRequest()
            {
                Amount = "0",
                ECRRefNum = "1",
                TenderType = 1,
                TransType = 10,
                OrigRefNum = transRefNum,
                AuthCode = transId,
            };

            ProcessTransResult result = null;
            PaymentResponse paymentResponse = null;
            try
            {
                result = ProcessPaymentRequest(request, out paymentResponse);
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage() { Text = $"Exception in _posLink.ProcessTrans - {ex}" });
            }
            // Compares the name of the result code enum with the OK text.
            if (!result.Code.ToString().Equals(OK_RESPONSE)) return null;

            var originalTransaction = new ReportResponse();
            originalTransaction.AuthCode = transId;
            originalTransaction.ECRRefNum = "1";
            originalTransaction.RefNum = transRefNum;
            originalTransaction.ApprovedAmount = paymentResponse.ApprovedAmount;
            originalTransaction.ResultCode = paymentResponse.ResultCode;
            // This reply text is kept so the add-tip branch reports it instead of a generic
            // message.
            if(paymentResponse.ResultTxt == "CANNOT EDIT MORE")
                _primaryError = paymentResponse.ResultTxt;
            originalTransaction.ExtData = paymentResponse.ExtData;
            return originalTransaction;
        }

        /// <summary>
        /// Keeps the previous status while POSLink reports -1. A null _posLink gives a null status
        /// that fails to parse and sets -1.
        /// </summary>
        public PaxReportStatus GetCurrentDeviceStatus()
        {
            var tempStatus = _posLink?.GetReportedStatus();
            if (tempStatus != -1)
            {
                if (!Enum.TryParse(tempStatus.ToString(), out _currentDeviceStatus))
                {
                    _currentDeviceStatus = (PaxReportStatus)(-1);
                }
            }

            return _currentDeviceStatus;
        }

        /// <summary>
        /// Customer-type transactions are ignored. Gift types run GetCard; the others run
        /// DoSemiIntegratedTransaction under _transactionLock. Forces with a reference or approval
        /// number, and every call while BlockingTransaction is set, run on the caller's thread; the
        /// rest run on a background thread.
        /// </summary>
        public void DoTransaction()
        {
            ErrorDetected = false;
            if (Trans.IsCustomerTransaction(_easyIntegrator.TransFields.TransType))
                return;

            EntryMethod = string.Empty;
            bool isGift = Trans.isGift(_easyIntegrator.TransFields.TransType);
            var action = isGift ? new Action(GetCard) : new Action(() =>
            {
                lock (_transactionLock)
                {
                    DoSemiIntegratedTransaction();
                }
            });

            // Parsed as (force with a reference or approval number) or BlockingTransaction,
            // because && binds tighter than ||.
            if (_easyIntegrator.TransFields.TransType.Equals(TransTypes.CreditForce) &&
                !(string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.UniqueTransRef) &&
                string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.ApprovalNumber)) ||
                BlockingTransaction)
            {
                DoTransaction(action);
            }
            else
            {
                _transThread = new Thread(() =>
                   {
                       DoTransaction(action);

                       // After a non-gift run, the record count is re-read once the card is out,
                       // so the next duplicate check and recovery use the newest reference.
                       if (!isGift)
                       {
                           if (WaitForCardRemoval())
                               _initialTransRef = GetInitialTransactionRef();
                       }
                   })
                   { IsBackground = true };
                _transThread.Start();
            }
        }

        /// <summary>
        /// Keeps two DoSemiIntegratedTransaction runs from overlapping when a new background thread
        /// starts before the last one ended.
        /// </summary>
        private object _transactionLock = new object();
        /// <summary>
        /// Activates the device when needed, shows an active or unavailable label named after the
        /// subtype, and runs the action only when the device answered.
        /// </summary>
        private void DoTransaction(Action action)
        {
            // The BRITETEC payvision DLL does not call isActivated() so we need it to check if device is activated
            if (!_isActive) _isActive = isActivated();

            // Known subtypes map to their own display names; any other subtype keeps this default.
            var deviceName = "MT30-S";
            if(!string.IsNullOrEmpty(PaxDeviceSubTypes.CurrentPaxDeviceSubtype))
            {
                switch (PaxDeviceSubTypes.CurrentPaxDeviceSubtype.ToUpper())
                {
                    case "S300":
                        deviceName = "S300-S";
                        break;
                    case "D210":
                        deviceName = "D210-S";
                        break;
                    case "S920":
                        deviceName = "S920-S";
                        break;
                }
            }
            if (!_retrySwipe)
            {
                MessageBus.Send(new UpdateProgressLabel() { Text = _isActive ? $"{deviceName} Active" : $"{deviceName} Unavailable" });
            }

            // An unreachable device answers the host with a communication error and code 100002
            // instead of running the action.
            if (!_isActive)
            {
                MessageBus.Send(new PosLinkPaymentResponse() { ApprovedAmount = "0", ResultTxt = "Device communication error.", ResultCode = "100002", MerchantId = _mid, IPAddress = _ip });
                return;
            }

            action.Invoke();
        }
        
        /// <summary>
        /// Initialize builds a new PosLink and CommSetting from the current fields, so only the
        /// serial port and _baudRate are added here, and logging is set up again.
        /// </summary>
        public void SetPort(string portName)
        {
            Initialize();
            _settings.SerialPort = portName.ToUpper();
            _settings.BaudRate = _baudRate;
            _posLink.CommSetting = _settings;
        }
        
        /// <summary>
        /// Debit transactions return true without capturing a signature; otherwise the result is
        /// whether the captured signature is valid.
        /// </summary>
        public bool RequestSignature()
        {
            try
            {
                MessageBus.Send(new HideCancel());
                if (Trans.isDebit(_easyIntegrator.TransFields.TransType)) return true;

                MessageBus.Send(new UpdateProgressLabel() { Text = "Get Signature" });
                MessageBus.Send(new SignatureStarted());
                _signature = GetSignature();
                _easyIntegrator.ResultsFields.Signature = _signature;

                MessageBus.Send(new SignatureCaptured() { Signature = _signature });
                return StaticMethods.IsValidSignature(_easyIntegrator.ResultsFields.Signature);
            }
            catch (Exception ex)
            {
                _easyIntegrator.Log.log("Exception in Mt30S.requestSignature : " + ex.Message, Verbosity.BASIC);
                _easyIntegrator.ResultsFields.ResultMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A SHOWMESSAGE request with no EDC type; true only when POSLink reports OK.
        /// </summary>
        public bool DisplayText(string text)
        {
            var request = new ManageRequest()
            {
                EDCType = -1
            };
            request.TransType = request.ParseTransType(ParseTransType.SHOWMESSAGE);
            request.DisplayMessage = text;

            var result = ProcessManageRequest(request);
            return result.Code == ProcessTransResultCode.OK;
        }
        
        /// <summary>
        /// Writes the signature, minus its first five characters (the length of "MT30:"), to a file
        /// named "signature" in the current directory. It converts that file to an image whose type
        /// is the last three characters of fileName. Example: "sig.png" gives "png".
        /// </summary>
        public bool GetSignaturePic(string signature, string fileName)
        {
            try
            {
                var request = new ManageRequest();
                File.WriteAllText("signature", signature.Substring("MT30:".Length));
                var fileType = fileName.Substring(fileName.Length - 3);
                request.ConvertSigToPic("signature", fileType, fileName);
                return true;
            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage() { Text = $"Exception in Mt30S.GetSignaturePic : {ex.Message}" });
                return false;
            }
        }

        public bool DisplaySignature { get; set; }
        public string EntryMethod { get; set; }

        public string DeviceName => Resource.DeviceName;

        public string UniqueTransId { get; set; }

        /// <summary>
        /// A timeout of "-1" is sent with the reboot request; the result is whether POSLink
        /// reported OK.
        /// </summary>
        public bool Reboot()
        {
            var request = new ManageRequest();
            request.TransType = request.ParseTransType(ParseTransType.REBOOT);
            request.Timeout = "-1";
            var result = ProcessManageRequest(request);
            return result.Code == ProcessTransResultCode.OK;
        }
        
        /// <summary>
        /// Shows the lines in reverse order, one SHOWMESSAGE each, and reverses the caller's list
        /// in place; with showNext it then waits on a Next dialog and clears the screen.
        /// </summary>
        private void DisplayLines(List<string> lines, bool showNext)
        {
            lines.Reverse();
            foreach (var line in lines) DisplayText(line);

            if (!showNext) return;
            ShowNextButton();
            ClearMessage();
        }

        private void ShowNextButton()
        {
            var request = new ManageRequest();
            request.TransType = request.ParseTransType(ParseTransType.SHOWDIALOG);
            request.Title = "Please click Next to continue.";
            request.Button1 = "Next";
            ProcessManageRequest(request);
        }

        private void ClearMessage()
        {
            var request = new ManageRequest();
            request.TransType = request.ParseTransType(ParseTransType.CLEARMESSAGE);
            ProcessManageRequest(request);
        }

        public ZalraVex.Interface.SignatureState SignatureState
        { get; set; }

        /// <summary>
        /// Shows a text box with up to three buttons from a background thread and waits
        /// _swipeTimeout + 5 seconds. Example: 60 sends Timeout "600" and waits 65 seconds before
        /// aborting the thread.
        /// </summary>
        public bool ShowForm()
        {
            if (!_isActive) _isActive = CheckConnection();
            if (!_isActive)
            {
                _easyIntegrator.ResultsFields.setException("PAX MT30S Unavailable");
                return false;
            }

            var request = new ManageRequest();
            request.TransType = request.ParseTransType(ParseTransType.SHOWTEXTBOX);
            request.Title = _easyIntegrator.FormFields.Title;
            request.Text = _easyIntegrator.FormFields.Message;
            request.DefaultValue = _easyIntegrator.FormFields.Message;
            request.Button1 = _easyIntegrator.FormFields.Button1Text;
            request.Button2 = _easyIntegrator.FormFields.Button2Text;
            request.Button3 = _easyIntegrator.FormFields.Button3Text;
            request.Timeout = (_swipeTimeout * 10).ToString(); // Timeout is in tenths of seconds

            ManageResponse response = null;
            var showFormTimeout = new System.Threading.AutoResetEvent(false);
            var thread = new Thread(() =>
            {
                var result = ProcessManageRequest(request, out response);
                showFormTimeout.Set();
            })
            { IsBackground = true };
            // Stored as _transThread, so a SoftwareCancel countdown can also abort it.
            _transThread = thread;
            thread.Start();

            var complete = showFormTimeout.WaitOne((_swipeTimeout + 5) * 1000); // Something is wrong,  this command should cancel after the timeout is exceeded.
            showFormTimeout.Close();
            try
            {
                if (!complete) _transThread?.Abort();
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage() { Text = $"Aborting ShowForm thread. - {e}" });
            }

            if (response == null)
            {
                _easyIntegrator.FormFields.Result = -1;
                _easyIntegrator.ResultsFields.ResultStatus = false;
                return false;
            }

            // Result is the pressed button number, 0 when none is reported, or -1 for a
            // non-success code; no reply at all sets -1 and ResultStatus false.
            if (response.ResultCode != "000000")
                _easyIntegrator.FormFields.Result = -1;
            else
                _easyIntegrator.FormFields.Result = string.IsNullOrWhiteSpace(response.ButtonNum) ? 0 : int.Parse(response.ButtonNum);

            return true;
        }

        public bool RequestSignatureCapture
        { get; set; }

        public void DisplayApproval(bool wasApproved)
        {
            throw new NotSupportedException();
        }

        public void Prepare(string amount)
        {
            throw new NotSupportedException();
        }

        public void SetMsr(byte[] config)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends INIT and copies its status into ResultsFields; with no reply and a non-OK result
        /// it reports a communication error.
        /// </summary>
        public void ResetPinpad()
        {
            var request = new ManageRequest();
            request.EDCType = request.ParseEDCType(string.Empty);
            request.TransType = request.ParseTransType(ParseTransType.INIT);
            request.Timeout = "10"; // Seconds
            request.Trans = -1;

            ManageResponse response = null;
            var result = ProcessManageRequest(request, out response);
            if(response != null)
            {
                _easyIntegrator.ResultsFields.ResultStatus = response.ResultCode == "000000";
                _easyIntegrator.ResultsFields.ResultMessage = response.ResultTxt;
            }
            else if(result.Code != ProcessTransResultCode.OK)
            {
                _easyIntegrator.ResultsFields.ResultStatus = false;
                _easyIntegrator.ResultsFields.ResultMessage = "Device communication error.";
            }
        }

        public void Displayline(string line)
        {
        }

        public bool WaitForSignature()
        {
            throw new NotSupportedException();
        }

        public bool GetSignature(string approval)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Fetches the last signature file into SigFilePath, reads and deletes it, and applies the
        /// x-scaling fix for the default prefix. It returns the prefix plus the Base64 of the UTF-8
        /// text, or an empty string for no signature, which keeps the caller's retry loop going.
        /// </summary>
        private string RetrieveSignature()
        {
            var request = new ManageRequest()
                          {
                              Timeout = (signatureTimeout * 10).ToString()
                          };

            request.TransType = request.ParseTransType(ParseTransType.GETSIGNATURE);
            request.SigSavePath = SigFilePath;

            ManageResponse response = null;
            var result = ProcessManageRequest(request, out response);
            var signature = string.Empty;
            if (result.Code.Equals(ProcessTransResultCode.OK))
            {
                var file = SigFilePath + "\\" + response.SigFileName;
                try
                {
                    signature = File.ReadAllText(file);
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    MessageBus.Send(new LogMessage() { Text = $"Error retrieving signature from file: {e}" });
                }
            }

            var presig = GetPresig();
            // The fix applies only with the default prefix, that is when the subtype is empty or
            // not one that GetPresig maps.
            if (presig == "MT30:")
                signature = FixPX7Signature(signature);

            return string.IsNullOrWhiteSpace(signature) ? string.Empty : presig + Convert.ToBase64String(Encoding.UTF8.GetBytes(signature));
        }

        /// <summary>
        /// Runs in two steps: DOSIGNATURE lets the customer sign, then GETSIGNATURE saves the file,
        /// which is read, deleted and encoded as in RetrieveSignature. It returns empty when
        /// inactive, null when signing did not end with OK even after waiting for card removal, and
        /// otherwise at least the prefix.
        /// </summary>
        public string GetSignature()
        {
            _aborted = false;
            if (_easyIntegrator.TransFields.TransType == TransTypes.RequestSignature && !_isActive) _isActive = isActivated();
            if (!_isActive) return string.Empty;

            var signature = string.Empty;
            var request = new ManageRequest()
                          {
                              Timeout = (signatureTimeout * 10).ToString()
                          };

            request.TransType = request.ParseTransType(ParseTransType.DOSIGNATURE);
            ManageResponse response = null;

            // After 4 seconds the host is told to show its cancel control; the thread is not
            // stopped when signing ends sooner.
            var displayCancelThread = new Thread(() =>
            {
                Thread.Sleep(4000);
                MessageBus.Send(new DisplayCancel());
            })
            { IsBackground = true };

            displayCancelThread.Start();
            var result = ProcessManageRequest(request, out response);
            // Ends any SoftwareCancel countdown that is running.
            MessageBus.Send(new TransactionComplete() { gotResult = true });
            // A remove-card reply waits for removal without a limit and repeats the signing step
            // once.
            if (response == null || !OK_RESPONSE.Equals(response.ResultTxt))
                if (_posLink.ManageResponse?.ResultCode == "100003" && _posLink.ManageResponse.ResultTxt.Contains(REMOVE_CARD_RESPONSE))
                {
                    if (WaitForCardRemoval())
                        result = ProcessManageRequest(request, out response);
                }
            if (response == null || !OK_RESPONSE.Equals(response.ResultTxt)) return null;

            request.TransType = request.ParseTransType(ParseTransType.GETSIGNATURE);
            request.SigSavePath = SigFilePath;
            result = ProcessManageRequest(request, out response);
            if (result.Code.Equals(ProcessTransResultCode.OK))
            {
                var file = SigFilePath + "\\" + response.SigFileName;
                try
                { 
                    signature = File.ReadAllText(file);
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    MessageBus.Send(new LogMessage() { Text = $"Error getting signature from file: {e}" });
                }
            }
            var presig = GetPresig();
            if (presig == "MT30:")
                signature = FixPX7Signature(signature);

            return presig + Convert.ToBase64String(Encoding.UTF8.GetBytes(signature));
        }

        /// <summary>
        /// Points are "x,y" pairs separated by '^', with "~" as its own token. If any x exceeds
        /// 180, each point whose y is not 65535 gets x divided by 3 (integer division) and keeps
        /// only two values. Otherwise the input returns unchanged. Example: "600,40^~" becomes
        /// "200,40^~"; "90,40^" stays.
        /// </summary>
        public string FixPX7Signature(string inSignature)
        {
            var hasXValuesThatExceed180 = false;
            var returnSignature = "";
            try
            {
                var sigParts = inSignature.Split('^');
                foreach (var part in sigParts)
                {
                    var xyValues = part.Split(',');
                    if (xyValues.Length == 1 && xyValues[0] == "~")
                        returnSignature += xyValues[0];
                    else
                    {
                        if (xyValues.Length < 2)
                        {
                            continue;
                        }
                        
                        // Parts with a y of 65535 are copied as they are and take no part in the
                        // scaling or the 180 test.
                        if (xyValues[1] != "65535")
                        {
                            var xValue = int.Parse(xyValues[0]);
                            if (xValue > 180)
                                hasXValuesThatExceed180 = true;

                            xValue = xValue / 3;

                            returnSignature += $"{xValue},{xyValues[1]}";
                            returnSignature += "^";
                        }
                        else
                        {
                            returnSignature += part;
                            returnSignature += "^";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _easyIntegrator.Log.log("Error processing signature on Mt30S - " + ex, Verbosity.BASIC);
                return inSignature;
            }

            // A parse error has already returned the input; the rebuilt string is used only when
            // scaling was needed.
            if (hasXValuesThatExceed180)
                return returnSignature;
            else
                return inSignature;
        }

        public void PromptForSignature()
        {
            throw new NotSupportedException();
        }

        public bool RetrieveSignature(ref string signature, string approval)
        {
            throw new NotSupportedException();
        }

        public void SendResult(bool isApproved, string approvalResult)
        {
            throw new NotSupportedException();
        }

        public void CleanUp()
        {
            throw new NotSupportedException();
        }

        public bool IsActivated
        { get; set; }

        public SwipeFields SwipeFields
        { get; set; }

        public bool StopLooping
        { get; set; }

        public bool FindTheDevice(bool forceIt)
        {
            throw new NotSupportedException();
        }

        public void Authorize(double amount, string transType)
        {
            throw new NotSupportedException();
        }

        public void SetIngenicoSwipeFields()
        {
            throw new NotSupportedException();
        }

        public void PostTransaction(bool justSignature)
        {
        }

        public bool GetSignature(string approval, string Get_SignatureProperty)
        {
            throw new NotSupportedException();
        }

        public string GetPin(string account, bool strictDebit, bool isReturn, decimal amt)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Closes the batch for all EDC types. On failure it logs and keeps the counters. On
        /// success it stores counts and amounts, converted from cents, with settled and submitted
        /// equal. Example: CreditAmount "12345" gives 123.45.
        /// </summary>
        public void CloseBatch()
        {
            var request = new BatchRequest();
            request.TransType = request.ParseTransType(ParseTransType.BATCHCLOSE);
            request.EDCType = request.ParseEDCType(ParseEdcType.All);

            BatchResponse response = null;
            var result = ProcessBatchRequest(request, out response);
            if (result.Code != ProcessTransResultCode.OK)
            {
                MessageBus.Send(new LogMessage() { Text = $"Error closing batch on device - {response?.ResultTxt} {response?.ResultCode}-PAX" });
                return;
            }

            // Reference numbering starts again after a closed batch, and _initialTransRef is set
            // to 0 at the end to match.
            _transRef = 0;

            var creditAmount = string.IsNullOrWhiteSpace(response.CreditAmount) ? 0 : decimal.Parse(response.CreditAmount) / 100;
            var debitAmount = string.IsNullOrWhiteSpace(response.DebitAmount) ? 0 : decimal.Parse(response.DebitAmount) / 100;

            _easyIntegrator.CloseBatchFields = new HardwareLibrary.CloseBatchFields
            {
                CreditCount = string.IsNullOrWhiteSpace(response.CreditCount) ? 0 : int.Parse(response.CreditCount),
                CreditSettled = creditAmount,
                CreditSubmitted = creditAmount,
                DebitCount = string.IsNullOrWhiteSpace(response.DebitCount) ? 0 : int.Parse(response.DebitCount),
                DebitSettled = debitAmount,
                DebitSubmitted = debitAmount
            };

            _easyIntegrator.ResultsFields = new HardwareLibrary.ResultsFields(_easyIntegrator)
            {
                ResultMessage = $"{response.ResultTxt} - {response.Message}-PAX"
            };

            _initialTransRef = 0;
        }

        public bool ValidateSetup(ref string error)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Success needs an OK result and a result code that parses to 0.
        /// </summary>
        public bool UpdateImage(string file)
        {
            var request = new ManageRequest();
            request.TransType = request.ParseTransType("UPDATEIMAGE");
            request.ImagePath = file;

            ManageResponse response = null;
            var result = ProcessManageRequest(request, out response);

            return result.Code.Equals(ProcessTransResultCode.OK) && StaticMethods.ParseInt(response.ResultCode, 0) == 0;
        }

        /// <summary>
        /// Resolves the settings control from the Kernel container.
        /// </summary>
        public UserControl GetUserControl()
        {
            return (UserControl)Kernel.Container.GetInstance<IMt30SControl>();
        }

        public bool ShowSignature { get; set; }

        /// <summary>
        /// Example: "30" gives 30 seconds; "1" or "0" give 60, as does text that ParseInt falls
        /// back on.
        /// </summary>
        public void SetSwipeTimeout(string timeout)
        {
            _swipeTimeout = StaticMethods.ParseInt(timeout, 60);
            if (_swipeTimeout < 2)
                _swipeTimeout = 60;
        }

        /// <summary>
        /// Example: "45" gives 45 seconds; values below 2 give 99, as does text that ParseInt falls
        /// back on.
        /// </summary>
        public void SetSignatureTimeout(string timeout)
        {
            signatureTimeout = StaticMethods.ParseInt(timeout, 99);
            if (signatureTimeout < 2)
                signatureTimeout = 99;
        }

        /// <summary>
        /// Creates a fresh PosLink, reapplies logging and builds CommSetting from the current
        /// fields. The settings are not attached to _posLink here; LoadNewSettings and SetPort do
        /// that.
        /// </summary>
        private void Initialize()
        {
            _posLink = new PosLink();
            SetupPaxLogging();
            _settings = new CommSetting()
            {
                CommType = _commType,
                DestPort = _tcpPort,
                TimeOut = "-1",
                BaudRate = _baudRate,
                DestIP = _ip
            };
        }

        /// <summary>
        /// Writes POSLink's log settings, level 1 when logging is on and 0 otherwise, to a
        /// per-logon file under common application data, then attaches them to _posLink. A save
        /// failure such as missing permissions is logged and shown but does not stop the caller.
        /// </summary>
        private void SetupPaxLogging()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GalriNex\\Log\\EIServer";
            var filename = "POSLog" + HardwareLibrary.LogonIdLookup.GetLogonId() + "_.txt";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            var logSettings = new LogManagement()
            {
                LogLevel = LoggingEnabled ? 1 : 0,
                LogSwitchMode = true,
                LogFilePath = path,
                LogFileName = filename
            };

            try
            {
                logSettings.saveFile();
                _posLink.LogManageMent = logSettings;
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage() { Text = $"Unable to save LogSetting.ini - possible permissions issue. {e.Message}" });
                MessageBus.Send(new ShowAlertMessage() { Message = $"Permissions issue, please check {logSettings.LogFilePath}." });
            }
        }

        /// <summary>
        /// Diagnostic swipe with the same request as GetCard but a credit EDC type; it returns the
        /// raw tracks and PAN as text.
        /// </summary>
        public string TestGetSwipe()
        {
            var request = new ManageRequest()
                          {
                              MagneticSwipeEntryFlag = "1",
                              ManualEntryFlag = "0",
                              Timeout = (_swipeTimeout * 10).ToString() // Timeout is in tenths of seconds
                          };

            request.TransType = request.ParseTransType(ParseTransType.INPUTACCOUNT);
            request.Trans = request.ParseTrans(ParseTrans.SALE);
            request.EDCType = request.ParseEDCType(ParseEdcType.Credit);

            ManageResponse response = null;
            var result = ProcessManageRequest(request, out response);
            if (result == null || result.Code == ProcessTransResultCode.ERROR)
            {
                _isActive = false;
                _easyIntegrator.Log.log("Error processing transaction on Mt30S - " + (result != null ? result.Msg : "Lost communication."), Verbosity.BASIC);
                return string.Empty;
            }

            if (response == null) return string.Empty;

            var track1 = response.Track1Data;
            var track2 = response.Track2Data;
            var pan = response.PAN;
            return "Track 1: " + track1 + " Track 2: " + track2 + " PAN: " + pan;

        }

        /// <summary>
        /// Diagnostic gift swipe with a fixed Timeout of "300", 30 seconds in tenths; empty tracks
        /// suggest a non-gift card.
        /// </summary>
        public string TestGiftGetSwipe()
        {
            var request = new ManageRequest()
                          {
                              MagneticSwipeEntryFlag = "1",
                              ManualEntryFlag = "0",
                              Timeout = "300"
                          };

            request.TransType = request.ParseTransType(ParseTransType.INPUTACCOUNT);
            request.Trans = request.ParseTrans(ParseTrans.SALE);
            request.EDCType = request.ParseEDCType("GIFT");

            ManageResponse response = null;
            var result = ProcessManageRequest(request, out response);
            if (result == null || result.Code == ProcessTransResultCode.ERROR)
            {
                _isActive = false;
                _easyIntegrator.Log.log("Error processing transaction on Mt30S - " + (result != null ? result.Msg : "Lost communication."), Verbosity.BASIC);
                return string.Empty;
            }

            if (response == null) return string.Empty;

            var track1 = response.Track1Data;
            var track2 = response.Track2Data;
            var pan = response.PAN;
            if(track1 == string.Empty && track2 == string.Empty)
                return "Invalid Gift Card, was this a Credit\\Debit Card?";
            else
                return $"Track 1: {track1} \nTrack 2: {track2} \nPAN: {pan} \nCOMBO: {track1}\n{track2}" ;

        }

        /// <summary>
        /// Returns the transaction total from the local total report, or empty on error.
        /// </summary>
        public string GetOpenBatchReport()
        {
            var request = new ReportRequest();
            request.TransType = request.ParseTransType(ReportType.LocalTotalReport);
            request.EDCType = request.ParseEDCType(ParseEdcType.All);

            ReportResponse response = null;
            var result = ProcessReportRequest(request, out response);
            if (result == null || result.Code == ProcessTransResultCode.ERROR)
            {
                _easyIntegrator.Log.log("Error processing open batch on Mt30S " + (result != null ? result.Msg : "Lost communication."), Verbosity.BASIC);
                return string.Empty;
            }

            return response.TransTotal;
        }

        /// <summary>
        /// MID is read with the credit EDC type and other variables with all types; a non-OK result
        /// gives an empty string.
        /// </summary>
        public string GetVariable(string varName)
        {
            var request = new ManageRequest();
            request.TransType = request.ParseTransType(ParseTransType.GETVAR);
            request.EDCType = varName.Equals("MID") ? request.ParseEDCType(ParseEdcType.Credit) : request.ParseEDCType(ParseEdcType.All);
            request.VarName = varName;

            ManageResponse response = null;
            var result = ProcessManageRequest(request, out response);
            return result.Code != ProcessTransResultCode.OK ? string.Empty : response.VarValue;
        }

        /// <summary>
        /// True only when POSLink reports OK.
        /// </summary>
        public bool SetVariable(string varName, string varValue)
        {
            var request = new ManageRequest();
            request.TransType = request.ParseTransType(ParseTransType.SETVAR);
            request.EDCType = request.ParseEDCType(ParseEdcType.All);
            request.VarName = varName;
            request.VarValue = varValue;

            var result = ProcessManageRequest(request);
            return result.Code == ProcessTransResultCode.OK;
        }

        public bool WaitingForResult()
        {
            return false;
        }

        /// <summary>
        /// Reads the device record at the duplicate checker's device transaction id. An unreadable
        /// or unapproved record returns true so the new payment goes ahead. For an unfinished
        /// attempt of the same amount the user is asked to reuse the approval: yes reports it and
        /// returns false. Otherwise the record goes to the store as recovered, and true lets the
        /// payment continue.
        /// </summary>
        public bool ReportResultsToTsl(PaxDupChecker dupChecker, DuplicateStatus status)
        {
            MessageBus.Send(new LogMessage() { Text = $"Reporting transaction to TSL - {dupChecker.TransLog}" });

            var tslClass = Kernel.Container.GetInstance<ITslClass>();
            tslClass.transFields = dupChecker.TransFields;

            var result = GetTransaction(dupChecker.TransLog.DeviceTransactionId.ToString());
            if (result.Code != ProcessTransResultCode.OK || _posLink.ReportResponse == null) return true;

            var transaction = _posLink.ReportResponse;
            if (transaction.ResultCode != "000000") return true;

            var extData = StaticMethods.ParseExtData(transaction.ExtData);

            var utcNow = DateTime.UtcNow;
            // Whole hours only; a half-hour offset loses its minutes.
            var localUtcOffset = TimeZoneInfo.Local.GetUtcOffset(utcNow).Hours;
            var amountTransacted = string.IsNullOrWhiteSpace(transaction.ApprovedAmount) ? 0 : decimal.Parse(transaction.ApprovedAmount) / 100;
            var terminalDateTime = string.IsNullOrWhiteSpace(transaction.Timestamp) ? DateTime.UtcNow : DateTime.ParseExact(transaction.Timestamp, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            // Only an unfinished attempt whose approved amount equals the current total is offered
            // for reuse; Duplicate status always goes to the store path below.
            if (status == DuplicateStatus.Unfinished && amountTransacted == _easyIntegrator.TransFields.AmountTotal)
            {
                var valueStorage = new ValueStorage<bool>();
                MessageBus.Send(new ShowQuestionDialogMessage()
                {
                    Question = $"It looks as though you experienced a disconnection. The transaction below was already approved.{Environment.NewLine}{Environment.NewLine}" +
                        $"Amount: ${StaticMethods.FormatAsAmount(amountTransacted)}{Environment.NewLine}" +
                        $"Approval Number: {transaction.AuthCode}{Environment.NewLine}" +
                        $"Customer Name: {extData.BillingName.Trim()}{Environment.NewLine}" +
                        $"Card Type: {CardTypeParser.ParseS80CardType(transaction.CardType)}{Environment.NewLine}" +
                        $"Time: {terminalDateTime}{Environment.NewLine}" +
                        $"Card Number: {transaction.BogusAccountNum.PadLeft(5, '*')}{Environment.NewLine}" +
                        $"Transaction ID: {transaction.RefNum}{Environment.NewLine}{Environment.NewLine}" +
                        $"Use the above approval number?",
                    Result = valueStorage,
                    Title = "Disconnection Error"
                });

                // Blocks this thread until the dialog handler sets the answer; nothing here times
                // out.
                while (!valueStorage.ValueSet) { }

                if (valueStorage.Value)
                {
                    // Moves the checker to the record found on the device; an empty RefNum gives
                    // 0.
                    dupChecker.DeviceTransactionId = string.IsNullOrWhiteSpace(transaction.RefNum) ? 0 : int.Parse(transaction.RefNum);

                    // Same signature rules as a new payment, applied to the transaction type that
                    // was logged.
                    if (RequestSignatureCapture &&
                        dupChecker.TransLog.TransFields.TransType != TransTypes.Void &&
                        dupChecker.TransLog.TransFields.TransType != TransTypes.CreditAddTip &&
                        !Trans.isDebit(dupChecker.TransLog.TransFields.TransType))
                    {
                        MessageBus.Send(new UpdateProgressLabel() { IsWaitingMessage = true, Text = "Requesting Signature" });
                        _signature = GetSignature();
                    }

                    var cardType = transaction.CardType;
                    if (string.IsNullOrEmpty(cardType) && !string.IsNullOrEmpty(extData.CardBin))
                    {
                        string parsedCardType = null;
                        parsedCardType = CardTypeParser.GetCardType(extData.CardBin, false);
                        if (string.IsNullOrEmpty(parsedCardType))
                        {
                            var paymentService = Kernel.Container.GetInstance<IPaymentServiceLayer>();
                            CardTypeInfo cardTypeInfo = paymentService.GetCardTypeInfo(extData.CardBin);
                            if (cardTypeInfo != null)
                            {
                                parsedCardType = cardTypeInfo.CardType;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(parsedCardType))
                        {
                            cardType = parsedCardType;
                        }
                    }

                    // Restores the logged transaction type, so the reply is handled as the type
                    // that was interrupted.
                    _easyIntegrator.TransFields.TransType = dupChecker.TransLog.TransFields.TransType;
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        IsTokenTransaction = false,
                        ApprovedAmount = transaction.ApprovedAmount,
                        AuthCode = transaction.AuthCode,
                        AvsResponse = string.Empty,
                        BogusAccountNum = transaction.BogusAccountNum,
                        CardType = cardType,
                        CvResponse = transaction.CvResponse,
                        ExtData = transaction.ExtData,
                        ExtraBalance = transaction.ExtraBalance,
                        HostCode = transaction.HostCode,
                        HostResponse = transaction.HostResponse,
                        Message = $"DupRecY - {transaction.Message}-PAX",
                        RawResponse = string.Empty,
                        RefNum = $"{_serialNumber} - {transaction.RefNum}",
                        RemainingBalance = transaction.RemainingBalance,
                        RequestedAmount = "0",
                        ResultCode = transaction.ResultCode,
                        ResultTxt = $"{transaction.ResultTxt}-PAX",
                        Timestamp = transaction.Timestamp,
                        Signature = _signature,
                        IsFsa = extData.ProgramType == 2,
                        DeviceBatchNumber = extData.BatchNum,
                        MerchantId = _mid,
                        UseShortToken = UseShortToken,
                        IPAddress = _ip
                    });
                    return false;
                }
            }

            // DupRecN marks an unfinished attempt that the user declined or whose amount differed;
            // DupRecAmount marks a Duplicate status.
            var dupResultMessage = status == DuplicateStatus.Unfinished ? "DupRecN" : "DupRecAmount";
            // The UniqueTransID forms match the rest of the class: "PAX_<ref>|TA_<token>" with
            // short tokens and a token (the force branch splits on "TA_"), "<serial> - <ref>"
            // without a token, and "DT<auth> - <ref>" without short tokens.
            _easyIntegrator.ResultsFields = new HardwareLibrary.ResultsFields(_easyIntegrator)
            {
                AccountCardType = CardTypeParser.ParseS80CardType(transaction.CardType),
                MaskedAccount = string.IsNullOrWhiteSpace(transaction.BogusAccountNum) ? string.Empty : $"************{transaction.BogusAccountNum}",
                AmountProcessed = string.IsNullOrWhiteSpace(transaction.ApprovedAmount) ? 0 : decimal.Parse(transaction.ApprovedAmount) / 100,
                ApprovalNumberResult = string.IsNullOrWhiteSpace(transaction.AuthCode) ? string.Empty : transaction.AuthCode,
                AVSResponseCode = string.Empty,
                AVSResponseText = string.Empty,
                CVVResponseCode = string.IsNullOrWhiteSpace(transaction.CvResponse) ? string.Empty : transaction.CvResponse,
                CVVResponseText = CvsMapper.GetCvsMessage(transaction.CvResponse),
                ResultStatus = transaction.ResultTxt.Equals(OK_RESPONSE),
                ResultMessage = string.IsNullOrWhiteSpace(transaction.Message) ? $"{dupResultMessage} - {transaction.ResultTxt}-PAX" : $"{dupResultMessage} - {transaction.Message}-PAX",
                BillingName = extData.BillingName,
                UniqueTransID = UseShortToken ? string.IsNullOrWhiteSpace(extData.Token) ? $"{_serialNumber} - {transaction.RefNum}" : $"PAX_{transaction.RefNum}|TA_{extData.Token}" : $"DT{transaction.AuthCode} - {transaction.RefNum}",
                AccountExpiryDate = extData.ExpDate,
                AmountCashBack = extData.CashBackAmount / 100,
                AmountBalance = extData.AmountDue / 100,
                AmountTipped = extData.TipAmount / 100,
                AID = extData.AID,
                TVR = extData.TVR,
                TSI = extData.TSI,
                CVMCode = extData.CVM,
                CardHolderVerificationMethod = StaticMethods.GetFriendlyCVM(extData.CVM),
                Signature = string.Empty,
                TransactionType = dupChecker.TransLog.TransFields.TransType,
                DeviceBatchNumber = extData.BatchNum,
                ComputerDateTime = utcNow,
                ComputerTimeZoneOffset = localUtcOffset,
                TerminalDateTime = terminalDateTime,
                Route = RouteInformation.None.ToString(),
                MerchantId = _mid
            };
            // Entry codes 1, 2, 4 and 5 map to named methods; any other code is reported as Keyed.
            switch (extData.EntryMethod)
            {
                case 1:
                    _easyIntegrator.ResultsFields.AccountEntryMethod = "Swiped";
                    break;
                case 2:
                    _easyIntegrator.ResultsFields.AccountEntryMethod = "Contactless";
                    break;
                case 4:
                    _easyIntegrator.ResultsFields.AccountEntryMethod = "Chipped";
                    break;
                case 5:
                    _easyIntegrator.ResultsFields.AccountEntryMethod = "EMVFallback";
                    break;
                default:
                    _easyIntegrator.ResultsFields.AccountEntryMethod = "Keyed";
                    break;
            }

            // The result fields are cleared only after the store call and a one-second pause, so
            // the new payment starts without them.
            tslClass.SendRecoveredTransaction();
            Thread.Sleep(1000);

            _easyIntegrator.ResultsFields.Clear();
            return true;
        }

        private ProcessTransResult ProcessManageRequest(ManageRequest request)
        {
            return ProcessManageRequest(request, out _);
        }

        /// <summary>
        /// Holds _posLinkProcessingLock across setting the request, ProcessTrans and reading the
        /// response, so the response belongs to this request.
        /// </summary>
        private ProcessTransResult ProcessManageRequest(ManageRequest request, out ManageResponse response)
        {
            ProcessTransResult ret = null;
            lock (_posLinkProcessingLock)
            {
                _posLink.ManageRequest = request;
                ret = _posLink.ProcessTrans();
                response = _posLink.ManageResponse;
            }
            return ret;
        }

        /// <summary>
        /// When the request has no ECR reference, the next _transRef value is used and also written
        /// to TransactionReference; a failure or decline takes the number back. Example: _transRef
        /// 7 sends "8", and a decline sets it back to 7. An exception returns an ERROR result with
        /// a null response.
        /// </summary>
        protected virtual ProcessTransResult ProcessPaymentRequest(PaymentRequest request, out PaymentResponse response)
        {
            bool localEcrSet = false;
            try
            {
                if (string.IsNullOrEmpty(request.ECRRefNum))
                {
                    _transRef++;
                    localEcrSet = true;
                    request.ECRRefNum = _easyIntegrator.TransFields.TransactionReference = _transRef.ToString();
                }

                var ret = SendPaymentRequestToDevice(request, out response);
                if (localEcrSet && (ret.Code != ProcessTransResultCode.OK || response.ResultCode != "000000"))
                {
                    _transRef--;
                }
                return ret;
            }
            catch (Exception)
            {
                if (localEcrSet)
                {
                    _transRef--;
                }
                response = null;
                return new ProcessTransResult()
                {
                    Code = ProcessTransResultCode.ERROR
                };
            }
        }

        /// <summary>
        /// ExtData is cleaned of empty tags inside the lock, just before sending.
        /// </summary>
        protected virtual ProcessTransResult SendPaymentRequestToDevice(PaymentRequest request, out PaymentResponse response)
        {
            ProcessTransResult ret = null;
            lock (_posLinkProcessingLock)
            {
                request.ExtData = SanitizeExtData(request.ExtData);

                _posLink.PaymentRequest = request;
                ret = _posLink.ProcessTrans();
                response = _posLink.PaymentResponse;
                // The reported status is reset after each payment, so GetCurrentDeviceStatus shows
                // only later reports.
                _currentDeviceStatus = (PaxReportStatus)(-1);
            }
            return ret;
        }

        /// <summary>
        /// Cuts text fields to the lengths the device accepts: reference 16, order number 32,
        /// street 32, zip 9. Example: a 20-character reference keeps its first 16 characters.
        /// </summary>
        public void SanitizeTransFieldsData()
        {
            if (_easyIntegrator.TransFields.TransactionReference != null && _easyIntegrator.TransFields.TransactionReference.Length > 16)
                _easyIntegrator.TransFields.TransactionReference = _easyIntegrator.TransFields.TransactionReference.Substring(0, 16);

            if (_easyIntegrator.TransFields.Level2OrderNumber != null && _easyIntegrator.TransFields.Level2OrderNumber.Length > 32)
                _easyIntegrator.TransFields.Level2OrderNumber = _easyIntegrator.TransFields.Level2OrderNumber.Substring(0, 32);

            if (_easyIntegrator.TransFields.BillingStreetAddress != null && _easyIntegrator.TransFields.BillingStreetAddress.Length > 32)
                _easyIntegrator.TransFields.BillingStreetAddress = _easyIntegrator.TransFields.BillingStreetAddress.Substring(0, 32);

            if (_easyIntegrator.TransFields.BillingZip != null && _easyIntegrator.TransFields.BillingZip.Length > 9)
                _easyIntegrator.TransFields.BillingZip = _easyIntegrator.TransFields.BillingZip.Substring(0, 9);
        }

        /// <summary>
        /// Removes extData blank values Example: <BinNumber></BinNumber> and <CardBin></CardBin>
        /// </summary>
        /// <param name="extData"></param>
        /// <returns></returns>
        public string SanitizeExtData(string extData)
        {
            string returnString = string.Empty;
            if (extData == null)
                return string.Empty;

            // Only flat elements whose text has no '<' match; the loop removes each match and
            // everything before it, so any text before or between elements that does not match is
            // dropped.
            Regex elementRegex = new Regex("<\\w+>([^<]*)</\\w+>");
            Match elementMatch = elementRegex.Match(extData);
            // Example: "<A>1</A><B></B><C> </C>" returns "<A>1</A>", since blank and empty values
            // are dropped.
            while (elementMatch.Success)
            {
                extData = extData.Remove(0, elementMatch.Index + elementMatch.Length);
                if (!string.IsNullOrWhiteSpace(elementMatch.Groups[1].Value))
                    returnString += elementMatch.Value;
                elementMatch = elementRegex.Match(extData);
            }

            return returnString;
        }

        /// <summary>
        /// Truncates the text fields, then checks amount, tax and tip against 999999.99 and the
        /// approval number against 10 characters, returning the first failure's message. Example:
        /// AmountTotal 1000000.00 fails.
        /// </summary>
        public bool ValidateTransFieldsData(out string invalidDataResponse)
        {
            SanitizeTransFieldsData();

            bool validate = false;
            if (_easyIntegrator.TransFields.AmountTotal.CompareTo(999999.99M) > 0)
                invalidDataResponse = "Amount Total field does not contain a valid value. Max field length is 8 digits";
            else if (_easyIntegrator.TransFields.ApprovalNumber != null && _easyIntegrator.TransFields.ApprovalNumber.Length > 10)
                invalidDataResponse = "Approval Number field does not contain a valid value. Max field length is 10 characters";
            else if (_easyIntegrator.TransFields.Level2Tax.CompareTo(999999.99M) > 0)
                invalidDataResponse = "Tax field does not contain a valid value. Max field length is 8 digits";
            else if (_easyIntegrator.TransFields.AmountTip.CompareTo(999999.99M) > 0)
                invalidDataResponse = "Amount Tip field does not contain a valid value. Max field length is 8 digits";
            else
            {
                validate = true;
                invalidDataResponse = string.Empty;
            }

            return validate;
        }

        private ProcessTransResult ProcessReportRequest(ReportRequest request)
        {
            return ProcessReportRequest(request, out _);
        }

        /// <summary>
        /// Holds the processing lock like ProcessManageRequest; the response is also left in
        /// _posLink.ReportResponse, which other methods read directly.
        /// </summary>
        private ProcessTransResult ProcessReportRequest(ReportRequest request, out ReportResponse response)
        {
            ProcessTransResult ret = null;
            lock (_posLinkProcessingLock)
            {
                _posLink.ReportRequest = request;
                ret = _posLink.ProcessTrans();
                response = _posLink.ReportResponse;
            }
            return ret;
        }

        protected virtual ProcessTransResult ProcessBatchRequest(BatchRequest request, out BatchResponse response)
        {
            ProcessTransResult ret = null;
            lock (_posLinkProcessingLock)
            {
                _posLink.BatchRequest = request;
                ret = _posLink.ProcessTrans();
                response = _posLink.BatchResponse;
            }
            return ret;
        }

        /// <summary>
        /// Sends only under token method 2; otherwise it returns without sending anything or
        /// answering the host. It sends TOKENIZE with the token request and any keyed card data.
        /// Approvals report ApprovedAmount "0" and store "&lt;serial&gt; - &lt;ref&gt;" as
        /// UniqueTransRef. The type is set back to CreditSaveCard at the end.
        /// </summary>
        private void DoCreditSaveCardTrans(PaymentRequest request)
        {
            if (!UseTransArmor)
                return;

            request.TenderType = request.ParseTenderType(ParseTenderType.Credit);
            request.TransType = request.ParseTransType("TOKENIZE");

            if (_tokenMethod == TRANSARMOR_TOKEN_METHOD)
                request.ExtData += $"<{XmlTags.TokenRequest}>1</{XmlTags.TokenRequest}>";

            if (AllowManualEntry &&
                !string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.AccountData) &&
                !string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.AccountExpirationDate))
            {
                request.ExtData +=
                    $"<{XmlTags.Account}>{_easyIntegrator.TransFields.AccountData}</{XmlTags.Account}><{XmlTags.ExpDate}>{_easyIntegrator.TransFields.AccountExpirationDate}</{XmlTags.ExpDate}>";
            }

            PaymentResponse response = null;
            var result = ProcessPaymentRequest(request, out response);

            MessageBus.Send(new TransactionComplete() { gotResult = true });
            if (result.Code == ProcessTransResultCode.OK)
            {
                if (response == null)
                {
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        ResultTxt = "Error processing transaction, please try again.",
                        MerchantId = _mid,
                        IPAddress = _ip
                    });
                    return;
                }

                // A decline cancels the device request and is reported unless AbortCurrent set
                // _ignoreCancel.
                if (response.ResultCode != "000000")
                {
                    _posLink.CancelTrans();

                    if (_ignoreCancel) return;
                    MessageBus.Send(new PosLinkPaymentResponse()
                    {
                        ApprovedAmount = "0",
                        AuthCode = response.AuthCode,
                        AvsResponse = response.AvsResponse,
                        BogusAccountNum = response.BogusAccountNum,
                        CardType = response.CardType,
                        CvResponse = response.CvResponse,
                        ExtData = response.ExtData,
                        ExtraBalance = response.ExtraBalance,
                        HostCode = response.HostCode,
                        HostResponse = response.HostResponse,
                        Message = response.Message + (!string.IsNullOrEmpty(response.Message) ? "-PAX" : string.Empty),
                        RawResponse = response.RawResponse,
                        RefNum = UseShortToken ? response.RefNum : $"DT{response.AuthCode} - {response.RefNum}",
                        RemainingBalance = response.RemainingBalance,
                        RequestedAmount = response.RequestedAmount,
                        ResultCode = response.ResultCode,
                        ResultTxt = response.ResultTxt + "-PAX",
                        Timestamp = response.Timestamp,
                        Signature = _signature,
                        MerchantId = _mid,
                        UseShortToken = UseShortToken,
                        IPAddress = _ip
                    });
                    _easyIntegrator.AllowSoftwareCancel = true;
                    return;
                }

                // The new reference is stored on the host fields in the short format, whatever
                // UseShortToken says.
                _easyIntegrator.TransFields.UniqueTransRef = $"{_serialNumber} - {response.RefNum}";
                var extData = StaticMethods.ParseExtData(response.ExtData);
                if (string.IsNullOrWhiteSpace(extData.BillingName))
                {
                    var billingName = StaticMethods.ParseExtData(response.ExtData).BillingName;
                    response.ExtData = StaticMethods.ModifyExtData(response.ExtData, "PLNameOnCard", billingName);
                }

                MessageBus.Send(new PosLinkPaymentResponse()
                {
                    ApprovedAmount = "0",
                    AuthCode = response.AuthCode,
                    AvsResponse = response.AvsResponse,
                    BogusAccountNum = response.BogusAccountNum,
                    CardType = response.CardType,
                    CvResponse = response.CvResponse,
                    ExtData = response.ExtData,
                    ExtraBalance = response.ExtraBalance,
                    HostCode = response.HostCode,
                    HostResponse = response.HostResponse,
                    Message = response.Message + (!string.IsNullOrEmpty(response.Message) ? "-PAX" : string.Empty),
                    RawResponse = response.RawResponse,
                    RefNum = UseShortToken ? $"{_serialNumber} - {response.RefNum}" : $"DT{response.AuthCode} - {response.RefNum}",
                    RemainingBalance = response.RemainingBalance,
                    RequestedAmount = response.RequestedAmount,
                    ResultCode = response.ResultCode,
                    ResultTxt = response.ResultTxt + "-PAX",
                    Timestamp = response.Timestamp,
                    Signature = _signature,
                    MerchantId = _mid,
                    TokenSaved = !string.IsNullOrEmpty(StaticMethods.ParseExtData(response.ExtData).Token),
                    IPAddress = _ip,
                    UseShortToken = UseShortToken
                });
            }
            else
            {
                MessageBus.Send(new LogMessage() { Text = $"Error processing transaction - CODE: {result.Code} Message: {result.Msg}" });
                MessageBus.Send(new CancelTransaction());
            }

            _easyIntegrator.AllowSoftwareCancel = true;
            _isProcessing = false;
            // Restores the save-card type, which the caller may have changed while processing.
            _easyIntegrator.TransFields.TransType = TransTypes.CreditSaveCard;
        }

        /// <summary>
        /// The order number is TransactionReference, or "0001" when empty. It is read before
        /// ProcessPaymentRequest may fill the reference, so an empty one gives the default here.
        /// </summary>
        private string AddOrderNumber(string extData)
        {
            var defaultOrderNumber = "0001";
            var orderNumber = string.IsNullOrEmpty(_easyIntegrator.TransFields.TransactionReference) ? defaultOrderNumber : _easyIntegrator.TransFields.TransactionReference;
            return extData + $"<{XmlTags.MOTOECommerceOrderNum}>{orderNumber}</{XmlTags.MOTOECommerceOrderNum}>";
        }

        /// <summary>
        /// Two instances are equal when they share IP and TCP port; serial port and comm type are
        /// not compared.
        /// </summary>
        public override bool Equals(object device)
        {
            var other = device as Mt30S;
            return other != null && _ip == other._ip && _tcpPort == other._tcpPort;
        }

        /// <summary>
        /// Chooses the signature prefix from the current subtype. Some subtypes get a variant when
        /// AppName contains a given text, which needs the AppName set by InitDevice. Empty or
        /// unlisted subtypes keep the default prefix, which also turns on FixPX7Signature.
        /// </summary>
        private string GetPresig()
        {
            var presig = "MT30:";
            if (string.IsNullOrEmpty(PaxDeviceSubTypes.CurrentPaxDeviceSubtype)) return presig;
            switch (PaxDeviceSubTypes.CurrentPaxDeviceSubtype.ToUpper())
            {
                case "D210":
                    presig = "D210:";
                    break;
                case "A920":
                case "A60":
                    presig = AppName.Contains("Rapid Connect") ? "A920RC:" : "A920:";
                    break;
                case "ARIES6":
                    presig = AppName.Contains("Rapid Connect") ? "ARIES6RC:" : "ARIES6:";
                    break;
                case "ARIES8":
                    presig = AppName.Contains("Rapid Connect") ? "ARIES8RC:" : "ARIES8:";
                    break;
                case "Q30L":
                    presig = "Q30:";
                    break;
            }
            return presig;
        }
	}
}
