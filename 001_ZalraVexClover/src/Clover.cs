namespace ZalraVex.Clover
{
    using com.clover.remotepay.sdk;
    using com.clover.remotepay.transport;
    using com.clover.sdk.v3.merchant;
    using com.clover.sdk.v3.payments;
    using ZalraVex.Clover.Properties;
    using ZalraVex.Interface;
    using ZalraVex.Interface.DTO;
    using HardwareLibrary;
    using static IOC.Kernel;
    using Messaging;
    using Messaging.Messages;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Xml;

    public partial class Clover : IClover, IEmv, IDevice, IDisposable, com.clover.remotepay.sdk.ICloverConnectorListener
    {
        /// <summary>
        /// This class is its own Clover connector listener. Requests go out through
        /// DeviceConnector, and replies arrive on the listener callbacks, which set fields, flags
        /// or _actionHandle that the requesting method waits on. _actionHandle is static and
        /// auto-resetting and is shared by all instances. Status, reset and read-card replies each
        /// set it, and each WaitOne consumes one signal; a waiting request clears it first, so a
        /// reply nobody waited for does not end the wait.
        /// </summary>
        private static EventWaitHandle _actionHandle = new AutoResetEvent(false);
        /// <summary>
        /// Holds the background thread that DoTransaction starts for a non-blocking transaction.
        /// Each such call replaces it with a new thread, and no code joins or aborts the old one.
        /// </summary>
        private Thread _transThread = null;
        /// <summary>
        /// Guards writes to IsTransactionInProgress. Request methods set the flag, and listener
        /// callbacks and cancel handlers clear it on the connector's or the message bus's threads.
        /// The SpinUntil loops read it without taking the lock.
        /// </summary>
        private object _cloverTransactionLock = new object();
        /// <summary>
        /// Guards DisableAlertResetDevice between ResetDeviceWhileClosing, which sets it, and
        /// OnDeviceError, which reads it and clears it when the ResetDevice error arrives.
        /// </summary>
        private object _cloverResetDeviceLock = new object();
        /// <summary>
        /// Guards _deviceState. DeviceStatus and ResetDevice set it to UNKNOWN before sending a
        /// request, and the status and reset replies overwrite it on the connector's thread.
        /// </summary>
        private object _cloverDeviceStatusLock = new object();
        /// <summary>
        /// Source of everything transaction-specific: TransFields supplies the type, amounts and
        /// references, DocParams holds the configuration XML, ResultsFields takes the signature,
        /// and Log records load and connection failures.
        /// </summary>
        private IEasyIntegrator _easyIntegrator;
        /// <summary>
        /// Cached XML elements for Devices, Pinpads and Clover. LoadSettings and Save each look all
        /// three up again before reading or writing attributes.
        /// </summary>
        private XmlElement _devices, _pinpad, _element;
        /// <summary>
        /// Set true by the SoftwareCancel and AbortCurrent handlers when the cancel or abort came
        /// from the host side rather than from the device.
        /// </summary>
        private bool _sendCancelResponse = false;
        /// <summary>
        /// Handshake flag for RetrievePaymentFromDevice. It is cleared just before the lookup is
        /// sent, set by OnRetrievePaymentResponse whatever the result, and polled by SpinUntil for
        /// up to DEVICE_REPLY_TIMEOUT_IN_MS.
        /// </summary>
        private bool _paymentLookupComplete = false;
        /// <summary>
        /// Holds the payment from the latest device lookup, or null when the lookup failed, timed
        /// out or had no id. Because it is static, every instance shares it. The CreditForce, Void
        /// and CreditAddTip branches of SendCloverPaymentResponse read card details from it instead
        /// of from the reply.
        /// </summary>
        private static Payment _retrievedPayment;
        /// <summary>
        /// Holds the type, amount, tip, card type, last four digits and external id of the last
        /// reported payment. Every SendCloverPaymentResponse that is not dropped rebuilds it.
        /// OnConfirmPaymentRequest compares each new payment against it, and while it is null every
        /// payment is accepted without a prompt.
        /// </summary>
        private static CloverResponse _lastPayment;
        /// <summary>
        /// Set by ConfirmPayment when the operator declines a challenged payment. The next
        /// SendCloverPaymentResponse call is then skipped entirely, and the flag is cleared.
        /// </summary>
        private bool _duplicateTransactionResult = false;
        /// <summary>
        /// Backing value for DeviceStatus. It is read right after a status or reset request, once
        /// the reply has arrived or the 10-second wait has ended.
        /// </summary>
        private CloverDeviceState _deviceState;
        /// <summary>
        /// Looks up earlier transactions by reference for the token, void, return, capture and
        /// tip-adjust flows. The constructor fills it once through the virtual GetTslClass.
        /// </summary>
        private readonly ITslClass _tslClass;

        /// <summary>
        /// These three pairing callbacks start as null and are given OnPairingCode,
        /// OnPairingSuccess and OnPairingState in the constructor. IntializeConnection passes all
        /// three to the WebSocket configuration, so pairing events from the connector come back to
        /// this instance.
        /// </summary>
        public PairingDeviceConfiguration.OnPairingCodeHandler PairingCodeHandler { get; } = null;

        public PairingDeviceConfiguration.OnPairingSuccessHandler PairingSuccessHandler { get; } = null;

        public PairingDeviceConfiguration.OnPairingStateHandler PairingStateHandler { get; } = null;

        /// <summary>
        /// Upper bound of 60 seconds for CheckConnection's wait for both the connected callback and
        /// the ready callback.
        /// </summary>
        private const int DEVICE_READY_TIMEOUT_IN_MS = 60000;
        /// <summary>
        /// Upper bound of 10 seconds for waits on a single device reply: status, reset, read card,
        /// payment lookup, void and capture.
        /// </summary>
        private const int DEVICE_REPLY_TIMEOUT_IN_MS = 10000;
        /// <summary>
        /// Attribute names under the Clover XML element. LoadSettings reads each of them, and Save
        /// writes most of them back.
        /// </summary>
        private const string SUBTYPE = "SubType";
        private const string REMOTEAPPLICATIONID = "RemoteApplicationId";
        private const string POSNAME = "POSName";
        private const string CONNECTIONTYPE = "ConnectionType";
        private const string SERIALNUMBER = "SerialNumber";
        private const string IPADDRESS = "IPAddress";
        private const string PORTNUMBER = "PortNumber";
        private const string DEFAULT_NETWORK_PROTOCOL = "wss://";
        private const string UNSECURE_NETWORK_PROTOCOL = "ws://";
        /// <summary>
        /// Path segment after host and port, so the URL takes the form scheme + IpAddress + ":" +
        /// PortNumber + "/remote_pay".
        /// </summary>
        private const string DEFAULT_APPLICATION_ID = "remote_pay";
        private const string ISLOGGINGENABLED = "IsLoggingEnabled";
        private const string LOGLENGTH = "LogMessageLength";
        private const string PINGTIMEINSECONDS = "PingTimeInSeconds";
        /// <summary>
        /// Names for the pairing token and PIN. LoadSettings takes their values from the
        /// CloverProperties settings store, not from the XML element.
        /// </summary>
        private const string PAIRINGAUTHTOKEN = "PairingAuthToken";
        private const string PAIRINGSECURITYPIN = "PairingSecurityPIN";
        private const string ISSECURECONNECTION = "IsSecureConnection";
        /// <summary>
        /// Action name of the device-side activity that RequestSignature starts to capture a
        /// signature outside a payment.
        /// </summary>
        private const string SIGNATURE_ACTIVITY_NAME = "com.milafen.signaturecapture.MainActivity";
        private string SIGNATURE_ACTIVITY_NAME_RESPONSE_KEY = "com.milafen.signaturecapture.MainActivity.MessageFromActivity";
        /// <summary>
        /// Host-name template used when ConnectionType is "SerialNumber". The device serial
        /// replaces &lt;SN&gt;, and the result takes IpAddress's place in the URL.
        /// </summary>
        private string SERIALNUMBER_ENDPOINT = "Clover-<SN>.local.";
        /// <summary>
        /// Token method codes read from the TokenMethod attribute: 0 is none, 1 is the value used
        /// when the attribute is missing, and 2 is the gateway method. Code 2 turns GetToken on,
        /// and code 1 makes UseTransArmor true.
        /// </summary>
        private const int NONE_TOKEN_METHOD = 0;
        private const int TRANSARMOR_TOKEN_METHOD = 1;
        private const int GATEWAY_TOKEN_METHOD = 2;
        /// <summary>
        /// Besides GetToken and UseTransArmor, the SoftwareCancel handler reads this field to
        /// decide whether a CreditSaveCard cancel happens on the signature screen and must be
        /// ignored.
        /// </summary>
        private int _tokenMethod = NONE_TOKEN_METHOD;
        /// <summary>
        /// Transaction option attribute names. Each one feeds a property that LoadSettings fills,
        /// and Save writes back all of them except TokenMethod, TipAmount, SignatureThreshold and
        /// the tip suggestion keys.
        /// </summary>
        private const string TIPMODE = "TipMode";
        private const string SIGNATURELOCATION = "SignatureLocation";
        private const string DISABLECASHBACK = "DisableCashback";
        private const string DISABLERESTARTFAILEDTXN = "DisableRestartFailedTxn";
        private const string DISABLEPRINTING = "DisablePrinting";
        private const string DISABLERECEIPTOPTIONS = "DisableReceiptOptions";
        private const string DISABLEDUPLICATECHECKING = "DisableDuplicateChecking";
        private const string AUTOACCEPTSIGNATURE = "AutoAcceptSignature";
        private const string AUTOACCEPTPAYMENTS = "AutoAcceptPayments";
        private const string REQUIREVOICEAUTH = "RequireVoiceAuth";
        private const string TRANSACTIONTIMEOUT = "TransactionTimeout";
        private const string CARDENTRY = "CardEntry";
        private const string CARDNOTPRESENT = "CardNotPresent";
        private const string TOKENMETHOD = "TokenMethod";
        private const string TIPAMOUNT = "TipAmount";
        private const string SIGNATURETHRESHOLD = "SignatureThreshold";
        /// <summary>
        /// Keys that LoadSettings copies, with their XML values, into RegionalExtras. Every sale,
        /// auth and payment refund request then carries them.
        /// </summary>
        private const string FISCAL_INVOICE_NUMBER_KEY = "FISCAL_INVOICE_NUMBER_KEY";
        private const string INSTALLMENT_PLAN_KEY = "INSTALLMENT_PLAN_KEY";
        /// <summary>
        /// Custom tip settings: a master switch, then for each of four slots an enable flag, a
        /// percentage and a label. LoadSettings turns the enabled slots into TipSuggestions.
        /// </summary>
        private const string ISCUSTOMTIPENABLED = "IsCustomTipEnabled";
        private const string ISTIP1ENABLED = "IsTip1Enabled";
        private const string ISTIP2ENABLED = "IsTip2Enabled";
        private const string ISTIP3ENABLED = "IsTip3Enabled";
        private const string ISTIP4ENABLED = "IsTip4Enabled";
        private const string TIPSUGGESTION1 = "TipSuggestion1";
        private const string TIPSUGGESTION2 = "TipSuggestion2";
        private const string TIPSUGGESTION3 = "TipSuggestion3";
        private const string TIPSUGGESTION4 = "TipSuggestion4";
        private const string TIPMESSAGE1 = "TipMessage1";
        private const string TIPMESSAGE2 = "TipMessage2";
        private const string TIPMESSAGE3 = "TipMessage3";
        private const string TIPMESSAGE4 = "TipMessage4";
        /// <summary>
        /// A cardholder name that the CreditSaveCard branch treats as no name. It is compared
        /// case-insensitively and replaced by an empty billing name on a match.
        /// </summary>
        private const string CNP_BILLING_NAME = "MANUALLY ENTERED";
        /// <summary>
        /// Name of the Devicename
        /// </summary>
        public string DeviceName { get; } = "Clover";
        /// <summary>
        /// AchteveID
        /// </summary>
        public string ApplicationId { get; set; }
        /// <summary>
        /// AchteveID
        /// </summary>
        public string ParameterId { get; set; }
        /// <summary>
        /// Get or Sets the signature displayed
        /// </summary>
        public bool DisplaySignature
        {
            get
            {
                // get the signature always.
                return true;
            }

            // The setter discards every value, so the getter reports true even after a caller sets
            // false.
            set
            {
            }
        }
        /// <summary>
        /// Is the card swipped
        /// </summary>
        public string EntryMethod { get; }
        /// <summary>
        /// Ref number (Clover, Moneris)
        /// </summary>
        public string UniqueTransId { get; set; }
        /// <summary>
        /// Signature capture state
        /// </summary>
        public SignatureState SignatureState { get; set; }
        /// <summary>
        /// Requests signature
        /// </summary>
        public bool RequestSignatureCapture { get; set; }
        /// <summary>
        /// Returns true if the device is connected and active (ie. Signature)
        /// </summary>
        public bool IsActivated { get; set; }
        /// <summary>
        /// Holds the track1,2,3 information
        /// </summary>
        public SwipeFields SwipeFields { get; set; }
        /// <summary>
        /// Stops the Active thread running
        /// </summary>
        public bool StopLooping { get; set; }
        /// <summary>
        /// Enables Token processing
        /// </summary>
        public bool GetToken { get; set; }
        /// <summary>
        /// Defaults to a Token Only Transaction
        /// </summary>
        public bool DefaultToToken { get; set; } = false;
        /// <summary>
        /// Enables MSR form for Keyed Gift Transactions
        /// </summary>
        public bool AllowManualEntry
        {
            get
            {
                // Reads the current transaction type each time, so manual entry is allowed only
                // for gift types. The setter below ignores assignments.
                return Trans.isGift(_easyIntegrator.TransFields.TransType);
            }
            set { }
        }
        /// <summary>
        /// Indicates if the token being used is TransArmor
        /// </summary>
        public bool UseTransArmor { get => _tokenMethod == TRANSARMOR_TOKEN_METHOD; }
        /// <summary>
        /// Provided if this is a blocking transaction or not
        /// </summary>
        public bool BlockingTransaction { set; get; } = false;
        /// <summary>
        /// Defaults to a Manual Entry
        /// </summary>
        public bool DefaultToManual
        {
            get
            {
                // Manual entry is the default for gift types. It is also the default for a
                // CreditForce with no original reference when voice auth is required and no
                // approval number has been entered. Example: TransType "CreditForce", empty
                // OriginalUniqueTransRef, the voice-auth setting on and a blank ApprovalNumber
                // give true; entering an approval number turns the result to false.
                if (Trans.isGift(_easyIntegrator.TransFields.TransType) ||
                    (string.IsNullOrEmpty(_easyIntegrator.TransFields.OriginalUniqueTransRef) && !string.IsNullOrEmpty(_easyIntegrator.TransFields.TransType) && _easyIntegrator.TransFields.TransType.Equals("CreditForce") && RequireVoiceAuthOnCreditForce && string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.ApprovalNumber)))
                {
                    return true;
                }
                return false;
            }
            // Assignments have no effect; the getter recomputes the value from TransFields on each
            // read.
            set { }
        }
        /// <summary>
        /// Forcing the skip of the signature capture 
        /// </summary>
        public bool SkipSignature { get; set; } = false;
        /// <summary>
        /// SN of the pin pad
        /// </summary>
        public string SerialNumber { get; private set; }
        /// <summary>
        /// Clover device status
        /// </summary>
        public CloverDeviceState DeviceStatus
        {
            get
            {
                lock (_cloverDeviceStatusLock)
                {
                    // Starts from UNKNOWN, so a caller gets UNKNOWN rather than an older state
                    // when no reply arrives within the 10-second wait.
                    _deviceState = CloverDeviceState.UNKNOWN;
                }

                // A signal left by a reply nobody waited for (DoTransaction's status request) is
                // cleared, so the wait below is for this request's reply.
                _actionHandle.Reset();
                // With no connector nothing is sent, and the getter waits out the timeout and
                // returns UNKNOWN, unless another reply sets the shared handle first.
                DeviceConnector?.RetrieveDeviceStatus(new RetrieveDeviceStatusRequest(true));
                // The wait's result is not checked, so a timeout and a reply both fall through to
                // the return of whatever _deviceState holds.
                _actionHandle.WaitOne(DEVICE_REPLY_TIMEOUT_IN_MS);

                return _deviceState;
            }
            private set { _deviceState = value; }
        }

        /// <summary>
        /// Returns the app id of the current running app
        /// </summary>
        public string RemoteApplicationId { get; set; }

        //************ Properties below this are what is set in the configuration *****************//

        private CloverDeviceType SubType { get; set; }
        /// <summary>
        /// Chooses between the TCP (WebSocket) configuration and the USB configuration in
        /// IntializeConnection.
        /// </summary>
        private CloverCommType CommType { get; set; }
        /// <summary>
        /// Passed only to the USB configuration.
        /// </summary>
        private string DeviceId { get; set; }
        private string POSName { get; set; }

        private string PortNumber { get; set; }
        /// <summary>
        /// Holds either "IPAddress", the value LoadSettings uses when the attribute is missing, or
        /// "SerialNumber". The latter makes IntializeConnection address the device by its
        /// serial-number host name instead of IpAddress.
        /// </summary>
        private string ConnectionType { get; set; }
        private string IpAddress { get; set; }

        /// <summary>
        /// Logging flag and ping interval for the connector configuration. LogMessageLength is the
        /// number SetLogLength sends to the device as its log level.
        /// </summary>
        private bool IsLoggingEnabled { get; set; }
        private int LogMessageLength { get; set; }
        private int PingTimeInSeconds { get; set; }
        /// <summary>
        /// Token from an earlier pairing, passed to the WebSocket configuration. OnPairingSuccess
        /// replaces it and saves it to the settings store.
        /// </summary>
        private string PairingAuthToken { get; set; }
        private string PairingSecurityPin { get; set; }
        /// <summary>
        /// ADJUST_AFTER_SALE sends sales as auth requests and is the only mode that allows
        /// CreditAddTip. TIP_PROVIDED makes DoSale send AmountTip as the tip.
        /// </summary>
        private CloverTipMode SelectedTipMode { get; set; }
        /// <summary>
        /// Nullable. LoadSettings sets NONE for text it does not recognize, and Save writes a null
        /// value as an empty string.
        /// </summary>
        private DataEntryLocation? SelectedSignatureLocation { get; set; }
        private bool DisableCashback { get; set; }
        private bool DisableRestartFailedTxn { get; set; }
        private bool DisablePrinting { get; set; }
        private bool DisableReceiptOptions { get; set; }
        private bool DisableDuplicateChecking { get; set; }
        private bool AutoAcceptSignature { get; set; }
        private bool AutoAcceptPayments { get; set; }
        public bool RequireVoiceAuthOnCreditForce { get; private set; }
        /// <summary>
        /// Bound for the SpinUntil waits in sale, auth, return, pre-auth, tip adjust and signature
        /// capture. Zero, whether stored or missing, becomes 60 at load time.
        /// </summary>
        private int TransactionTimeoutInSeconds { get; set; }
        /// <summary>
        /// Integer set of card entry methods, passed unchanged to sale, auth, pre-auth, refund,
        /// read-card and vault requests.
        /// </summary>
        private int CardEntry { get; set; }
        private bool CardNotPresent { get; set; }

        /// <summary>
        /// Passed unchanged to sale and auth requests.
        /// </summary>
        private long SignatureThreshold { get; set; }
        private bool CustomTipsAllowed { get; set; }
        /// <summary>
        /// Holds up to four suggestions, added in slot order 1 to 4 by LoadSettings, and only when
        /// custom tips are enabled.
        /// </summary>
        private List<TipSuggestion> TipSuggestions { get; set; } = new List<TipSuggestion>();
        /// <summary>
        /// Built by IntializeConnection for TCP or USB. For any other CommType it keeps its
        /// previous value, which is null on the first call.
        /// </summary>
        private CloverDeviceConfiguration SelectedConnectionConfig { get; set; }
        /// <summary>
        /// Public, so the integrator and this class can share one connector. The constructor adopts
        /// the integrator's connector, and IntializeConnection hands each newly built one back.
        /// </summary>
        public ICloverConnector DeviceConnector { get; set; }

        /// <summary>
        /// Set by OnDeviceReady and OnDeviceConnected and cleared by OnDeviceDisconnected.
        /// CheckConnection needs both flags to be true.
        /// </summary>
        private bool DeviceReady { get; set; } = false;
        private bool DeviceConnected { get; set; } = false;
        /// <summary>
        /// Merchant and device details from the ready callback. OnDeviceReady reads the device
        /// serial number from here.
        /// </summary>
        private MerchantInfo CurrentDeviceMerchantInfo { get; set; } = null;
        /// <summary>
        /// Last signature text. ParseSignature writes it as a side effect, and
        /// OnVerifySignatureRequest resets it first.
        /// </summary>
        private string Signature { get; set; }

        /// <summary>
        /// True from the start of DoTransaction or RequestSignature until a response, a signature
        /// reply, a cancel handler or a connection failure clears it. The Do* methods poll it to
        /// know when to stop waiting.
        /// </summary>
        private bool IsTransactionInProgress { get; set; }
        /// <summary>
        /// Set by OnDeviceActivityEnd when the device reports the network as unavailable.
        /// SendCloverPaymentResponse checks it after a 500 ms pause so that the host gets only the
        /// outage message, then clears it.
        /// </summary>
        private CloverDeviceEvent _previousDeviceError = null;
        private object _cloverOfflineErrorLock = new object();
        /// <summary>
        /// Suppresses device-error alerts after ResetDeviceWhileClosing until an error whose
        /// message mentions ResetDevice arrives.
        /// </summary>
        private bool DisableAlertResetDevice { get; set; }
        /// <summary>
        /// 32-character id of the current request from GenerateExternalId. The timeout lookup,
        /// _lastPayment and the vaulted-card response use it, and SendCloverPaymentResponse clears
        /// it after each reply it handles.
        /// </summary>
        private string _currentExternalId = string.Empty;
        /// <summary>
        /// Filled in LoadSettings with the fiscal invoice and installment plan values, then copied
        /// into each sale, auth and payment refund request.
        /// </summary>
        public Dictionary<string, string> RegionalExtras { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Both flags stay false except inside DoForce's no-original path, which sets them for one
        /// DoSale call and then restores them.
        /// </summary>
        private bool ForceOffline { get; set; } = false;
        private bool AllowOffline { get; set; } = false;
        private bool IsSecureConnection { get; set; }

        #region Constructor & Destructor 

        /// <summary>
        /// Instantiate the Clover device interface, using the local connection configuration required for direct communications.
        /// </summary>
        public Clover(IEasyIntegrator easyIntegrator)
        {
            // Stored first, because the message handlers, LoadSettings and GetTslClass overrides
            // may all read it.
            _easyIntegrator = easyIntegrator;

            // Resolved through the virtual GetTslClass, so a subclass can supply a different
            // lookup before any transaction runs.
            _tslClass = GetTslClass();

            // Reuses a connector the integrator already holds. If the integrator is another
            // IEasyIntegrator, or its connector is null, DeviceConnector stays null until
            // CheckConnection builds one.
            if (_easyIntegrator is EasyIntegrator integrator)
            {
                DeviceConnector = (ICloverConnector)integrator.DeviceConnector;
            }

            // Have to receive this message here so that we can detect a cancel event.
            MessageBus.Receive<SoftwareCancel>(this, _ =>
            {
                // Treats a save-card cancel as on the signature screen when the gateway token
                // method is set, or when no token method is set and the configured processor
                // equals the integrator's processor constant, compared case-insensitively. The
                // cancel acts only when the Clover pad is selected and it is not such a save-card
                // case; otherwise this handler ignores it.
                var isSignatureScreen = _tokenMethod == GATEWAY_TOKEN_METHOD ||
                                        (_tokenMethod == NONE_TOKEN_METHOD && easyIntegrator.ConfigFields.Processor
                                             .ToLower().Equals(
                                                 easyIntegrator.ConfigFields.PROCESSOR_MIVONO_NET.ToLower()));

                // Dont allow cancelling a CreditSaveCard on this processor due to devices deadlock
                if (_easyIntegrator.TheSelectedPinPad.Equals(SelectedPINPad.Clover) &&
                    !(_easyIntegrator.TransFields.TransType == "CreditSaveCard" && isSignatureScreen))
                {
                    _sendCancelResponse = true; // Cancel event was from our EasyIntegrator.
                    // CancelCurrentTransaction sends ESC to the device. The waiting Do* method
                    // then ends through the device's failure reply or its own timeout.
                    CancelCurrentTransaction();
                    MessageBus.Send(new UpdateProgressLabel() { Text = "Cancelling..." });
                }
            });

            // Unlike SoftwareCancel, an abort sends nothing to the device. It only sets the flag
            // and clears the progress text, so a running request keeps waiting for its reply or
            // timeout.
            MessageBus.Receive<AbortCurrent>(this, _ =>
            {
                if (_easyIntegrator.TheSelectedPinPad.Equals(SelectedPINPad.Clover))
                {
                    _sendCancelResponse = true; // Abort event was triggered
                    MessageBus.Send(new UpdateProgressLabel() { Text = string.Empty });
                }
            });

            // Settings load after both message handlers are registered. A failure inside
            // LoadSettings is logged and leaves the later settings at their defaults.
            LoadSettings();

            // Attaches the pairing methods to the get-only delegate properties. They must be in
            // place before IntializeConnection passes them to the WebSocket configuration.
            PairingCodeHandler += OnPairingCode;
            PairingSuccessHandler += OnPairingSuccess;
            PairingStateHandler += OnPairingState;
        }

        /// <summary>
        /// Clean up and dispose
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (DeviceConnector != null)
                {
                    // The listener is removed before disposal so no callback reaches this object
                    // afterwards. OnDeviceDisconnected then clears the connected flag, the ready
                    // flag and the merchant info.
                    DeviceConnector.RemoveCloverConnectorListener(this);
                    OnDeviceDisconnected();
                    DeviceConnector?.Dispose();
                }
            }
            catch
            {
                // Do nothing
            }
            finally
            {
                // The connector is dropped even if removal or disposal threw, so a later
                // CheckConnection starts from a new one.
                DeviceConnector = null;
            }
        }

        /// <summary>
        /// Gets the current instance of TslClass
        /// </summary>
        protected virtual ITslClass GetTslClass()
        {
            // Resolved from the IOC container. The method is virtual, so a subclass can return
            // another implementation.
            return IOC.Kernel.Container.GetInstance<ITslClass>();
        }

        #endregion Constructor & Destructor

        #region IClover Implementations

        /// <summary>
        /// Checks if the current device is connected/ready
        /// </summary>
        /// <returns>bool</returns>
        public bool CheckConnection()
        {
            // Builds a new connector and disposes any old one, even when the device is already
            // connected. A failure inside is only logged, and the wait below then decides the
            // result.
            IntializeConnection();
            // Wait for the connection to be successful before proceeding
            SpinWait.SpinUntil(() => DeviceConnected && DeviceReady, DEVICE_READY_TIMEOUT_IN_MS);
            // Returns false when the 60-second wait ends without both flags. The callbacks that
            // set them run on the connector's threads.
            return DeviceConnected && DeviceReady;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void OpenPort()
        {
            // This is not applicable for Clover.
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public bool IsActive()
        {
            // This is not applicable for Clover.
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="active">Set to clover active; this will always be true for the clover as it is not applicable</param>
        public void SetActive(bool active)
        {
            // This is not applicable for Clover. Always Active...  Ignore any calls to me set on or off.
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void Online()
        {
            // Implementation is not applicable for Clover.
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void HardReset()
        {
            // Implementation is not applicable for Clover.
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void StopReading()
        {
            // Implementation is not applicable for Clover.
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void Offline()
        {
            // Implementation is not applicable for Clover.
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="debitEnabled">not used</param>
        public void SetCard(bool debitEnabled)
        {
            // Implementation is not applicable for Clover.
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <returns>bool</returns>
        public bool ForceOnLine()
        {
            // Implementation is not applicable for Clover.
            return true;
        }

        /// <summary>
        /// Start the payment transaction
        /// </summary>
        public void DoTransaction()
        {
            lock (_cloverTransactionLock)
            {
                // Marks the start before any connection check, so the Do* wait loops see true
                // until a response, a cancel or a failure clears it.
                IsTransactionInProgress = true;
            }

            PaxDeviceSubTypes.ClearCurrentPaxDeviceSubtype();

            // The connection is rebuilt only when both flags are false. If either one is true, the
            // request goes to the existing connector.
            if (!DeviceConnected && !DeviceReady)
            {
                var connectionResponse = CheckConnection();

                if (!connectionResponse)
                {
                    // On a failed connection the host gets both an alert (unless the device is
                    // silent) and a failure response with the IP address and serial number, and
                    // the in-progress flag is cleared.
                    SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                    IsTransactionInProgress = false;
                    CloverPaymentResponse response = new CloverPaymentResponse() { Message = Errors.Device_connection_error, ResultTxt = Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, IPAddress = IpAddress, Timestamp = DateTime.Now.ToString(), SerialNumber = SerialNumber };
                    MessageBus.Send(response);
                    return;
                }
            }

            // Device status is requested before every transaction. The reply updates _deviceState
            // and sets the shared _actionHandle, but nothing waits for it here (the next request
            // that waits clears that signal first).
            DeviceConnector.RetrieveDeviceStatus(new RetrieveDeviceStatusRequest(true));
            // Reset for each transaction. SendCloverPaymentResponse also clears it after every
            // reply it handles.
            SkipSignature = false;

            // Only sales, returns, voids and tip adjusts go into runTransaction. Force, pre-auth
            // and save-card run in the switch on the calling thread before the blocking choice
            // below, which leaves runTransaction null and makes that step do nothing.
            Action runTransaction = null;

            // An unknown TransType matches no case. Nothing is sent, and IsTransactionInProgress
            // stays true.
            switch (_easyIntegrator.TransFields.TransType)
            {
                case "CreditSale":
                case "DebitSale":
                    // With ADJUST_AFTER_SALE, sales go out as auth requests, because DoTipAdjust
                    // accepts a later tip only in that mode. Every other tip mode sends a real
                    // sale request.
                    runTransaction = SelectedTipMode == CloverTipMode.ADJUST_AFTER_SALE ? new Action(DoAuth) : new Action(DoSale);
                    break;

                case "CreditForce":
                    DoForce();
                    break;

                case "CreditAuth":
                    DoPreAuth();
                    break;

                case "CreditReturn":
                    runTransaction = new Action(DoReturn);
                    break;

                case "Void":
                    runTransaction = new Action(DoVoid);
                    break;

                case "CreditAddTip":
                    runTransaction = new Action(DoTipAdjust);
                    break;

                case "CreditSaveCard":
                    DoSaveCard();
                    break;
            }

            // Non-blocking runs the request on a background thread and returns at once, and the
            // result reaches the host only through MessageBus. Blocking runs it on the caller's
            // thread, which then waits up to the transaction timeout.
            if (!BlockingTransaction)
            {
                _transThread = new Thread(() =>
                {
                    runTransaction?.Invoke();
                })
                { IsBackground = true };

                _transThread.Start();
            }
            else
            {
                runTransaction?.Invoke();
            }
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void SetPort(string portName)
        {
            // Implementation is not applicable for Clover.
        }

        private bool SoftwareCancelOfRequestSignature { get; set; }

        /// <summary>
        /// Runs request signature
        /// </summary>
        /// <returns>bool</returns>
        public bool RequestSignature()
        {
            // A fresh object serves as the subscriber key for the cancel handler below. The
            // finally block can then remove that handler alone, leaving the constructor's
            // SoftwareCancel handler registered.
            var signatureCancel = new object();
            try
            {
                lock (_cloverTransactionLock)
                {
                    IsTransactionInProgress = true;
                }

                // Same connection check as DoTransaction. On failure the host gets a failure
                // response and the method returns false.
                if (!DeviceConnected && !DeviceReady)
                {
                    var connectionResponse = CheckConnection();

                    if (!connectionResponse)
                    {
                        SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                        IsTransactionInProgress = false;
                        CloverPaymentResponse response = new CloverPaymentResponse() { Message = Errors.Device_connection_error, ResultTxt = Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, IPAddress = IpAddress, Timestamp = DateTime.Now.ToString(), SerialNumber = SerialNumber };
                        MessageBus.Send(response);
                        return false;
                    }
                }

                // This registers a cancel handler for the signature screen. It resets the device,
                // sets the flag that makes OnCustomActivityResponse ignore the late reply, asks
                // the host to cancel, and clears the in-progress flag to end the wait below. It is
                // removed again once this request ends.
                MessageBus.Receive<SoftwareCancel>(signatureCancel, _ =>
                {
                    if (DeviceConnected)
                    {
                        DeviceConnector.ResetDevice();
                        SoftwareCancelOfRequestSignature = true;
                    }
                    MessageBus.Send(new CancelTransaction());
                    lock (_cloverTransactionLock)
                    {
                        IsTransactionInProgress = false;
                    }
                });
                // Cleared after registration, so a cancel from an earlier signature request does
                // not make OnCustomActivityResponse drop this request's reply.
                SoftwareCancelOfRequestSignature = false;

                MessageBus.Send(new UpdateProgressLabel() { Text = "Get Signature" });
                MessageBus.Send(new SignatureStarted());
                // The generated id goes to the activity in the JSON payload and also replaces
                // _currentExternalId, which the timeout path below looks up.
                var externalId = GenerateExternalId();
                var transactionName = "DemoDevice";
                var customActivityRequest = new CustomActivityRequest();
                customActivityRequest.Action = SIGNATURE_ACTIVITY_NAME;
                customActivityRequest.NonBlocking = false;
                customActivityRequest.Payload = "{ \"external_tran_id\": \"" + externalId + "\", \"device_name\": \"" + transactionName + "\"}";
                // The activity runs with NonBlocking set to false. Its answer arrives through
                // OnCustomActivityResponse or OnMessageFromActivity, and each of them clears
                // IsTransactionInProgress.
                DeviceConnector.StartCustomActivity(customActivityRequest);

                // Waits for a reply or for the cancel handler to clear the flag, for at most
                // TransactionTimeoutInSeconds (60 by default).
                SpinWait.SpinUntil(() => !IsTransactionInProgress, TransactionTimeoutInSeconds * 1000);
                if (IsTransactionInProgress)
                {
                    // On timeout this reuses the payment timeout path. That path rechecks the
                    // connection, sends ESC, and looks up _currentExternalId as a payment.
                    HandleTimedOutTransaction();
                }
            }
            catch (Exception e)
            {
                // Any exception makes the method return false, and the finally block still removes
                // the cancel handler.
                Console.WriteLine(e);
                return false;
            }
            finally
            {
                MessageBus.UnRegister(signatureCancel);
            }

            // True also after a timeout or a cancel; only an exception gives false.
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public bool DisplayText(string text)
        {
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public bool GetSignaturePic(string signature, string fileName)
        {
            // Implementation is not applicable for Clover
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public bool Reboot()
        {
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public bool ShowForm()
        {
            return true;
        }

        /// <summary>
        /// Provides the usercontrol for easy integrator to use in its forms.
        /// </summary>
        public System.Windows.Controls.UserControl GetUserControl()
        {
            try
            {
                // The container's ICloverControl is cast to a WPF UserControl. If the registration
                // is not one, the cast throws InvalidCastException, which is written to the
                // console and rethrown.
                return (System.Windows.Controls.UserControl)Container.GetInstance<ICloverControl>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void DisplayApproval(bool wasApproved)
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void Prepare(string amount)
        {
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void SetMsr(byte[] config)
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void ResetPinpad()
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void Displayline(string line)
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <returns>bool</returns>
        public bool WaitForSignature()
        {
            // Implementation is not applicable for Clover
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <returns>bool</returns>
        public bool GetSignature(string approval)
        {
            return true;
        }

        /// <summary>
        /// No Implemenation
        /// </summary>
        public void PromptForSignature()
        {
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <returns></returns>
        public bool RetrieveSignature(ref string signature, string approval)
        {
            // Implementation is not applicable for Clover
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void SendResult(bool isApproved, string approvalResult)
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void CleanUp()
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="forceIt"></param>
        /// <returns>bool</returns>
        public bool FindTheDevice(bool forceIt)
        {
            // Implementation is not applicable for Clover
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void Authorize(double amount, string transType)
        {
            // Implementation is not applicable for Clover as this is for CAT only
        }

        /// <summary>
        /// Sets the swipe fields
        /// </summary>
        public void SetIngenicoSwipeFields()
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void PostTransaction(bool justSignature)
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public bool GetSignature(string approval, string Get_SignatureProperty)
        {
            // Implementation is not applicable for Clover
            return true;
        }

        /// <summary>
        /// Gets a pin number (Compatibility)
        /// </summary>
        /// <returns>string</returns>
        public string GetPin(string account, bool strictDebit, bool isReturn, decimal amt)
        {
            // Pins are not used in Clover interface
            return string.Empty;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public void CloseBatch()
        {
            // Implementation is not applicable for Clover
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="error">string</param>
        /// <returns>bool</returns>
        public bool ValidateSetup(ref string error)
        {
            // Implementation is not applicable for Clover
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="file"></param>
        /// <returns>bool</returns>
        public bool UpdateImage(string file)
        {
            // Implementation is not applicable for Clover
            return true;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <returns>bool</returns>
        public string TestGetSwipe()
        {
            // Implementation is not applicable for Clover
            return string.Empty;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <returns>bool</returns>
        public string TestGiftGetSwipe()
        {
            // Implementation is not applicable for Clover
            return string.Empty;
        }

        /// <summary>
        /// No implementation
        /// </summary>
        public bool WaitingForResult()
        {
            return true;
        }

        /// <summary>
        /// Sets the Log Level of the device
        /// </summary>
        public bool SetLogLength()
        {
            // Same connection check as DoTransaction, but a failure here only alerts and returns
            // false, with no payment response.
            if (!DeviceConnected && !DeviceReady)
            {
                var connectionResponse = CheckConnection();

                if (!connectionResponse)
                {
                    SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                    return false;
                }
            }

            // Sends the configured LogMessageLength as the device's log level. The success alert
            // follows whether or not the device applied it, because no reply is awaited.
            DeviceConnector.SetLogLevel(LogMessageLength);
            SendAlertNotification("Success", "Set Log Level");
            return true;
        }

        /// <summary>
        /// Checks Device Status of clover
        /// </summary>
        public bool CheckDeviceStatus()
        {
            if (!DeviceConnected && !DeviceReady)
            {
                var connectionResponse = CheckConnection();

                if (!connectionResponse)
                {
                    SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                    return false;
                }
            }

            // Reading DeviceStatus blocks this call for up to 10 seconds while it waits for the
            // status reply.
            SendAlertNotification("Device Status: " + DeviceStatus.ToString(), "Device Status");
            return true;
        }

        /// <summary>
        /// Accepts the signature
        /// </summary>
        public void AcceptSignature(object request)
        {
            ((VerifySignatureRequest)request).Accept();
        }

        /// <summary>
        /// Rejects the signature
        /// </summary>
        public void RejectSignature(object request)
        {
            ((VerifySignatureRequest)request).Reject();
        }

        /// <summary>
        /// Shows the welcome screen on the clover device
        /// </summary>
        public bool ShowWelcome()
        {
            if (!DeviceConnected && !DeviceReady)
            {
                var connectionResponse = CheckConnection();

                if (!connectionResponse)
                {
                    SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                    return false;
                }
            }

            // Fire and forget: true means the welcome request was sent, not that the screen
            // changed.
            DeviceConnector.ShowWelcomeScreen();
            return true;
        }

        /// <summary>
        /// Resets the device when closing app
        /// </summary>
        public bool ResetDeviceWhileClosing()
        {
            lock (_cloverResetDeviceLock)
            {
                // Set under the lock, so OnDeviceError on another thread sees the flag and stays
                // silent until the ResetDevice error clears it.
                DisableAlertResetDevice = true;
            }

            // With no connector nothing is sent, and the flag stays set until a later error
            // mentions ResetDevice.
            DeviceConnector?.ResetDevice();
            return true;
        }

        /// <summary>
        /// Shows the Thank you screen on the clover device
        /// </summary>
        public bool ShowThankYou()
        {
            if (!DeviceConnected && !DeviceReady)
            {
                var connectionResponse = CheckConnection();

                if (!connectionResponse)
                {
                    SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                    return false;
                }
            }

            // Fire and forget, like ShowWelcome.
            DeviceConnector.ShowThankYouScreen();
            return true;
        }

        /// <summary>
        /// Reads the card data for CAT
        /// </summary>
        public bool ReadCard()
        {
            if (!DeviceConnected && !DeviceReady)
            {
                var connectionResponse = CheckConnection();

                if (!connectionResponse)
                {
                    SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                    return false;
                }
            }

            // Uses the configured entry methods without forcing swipe PIN entry. The data read is
            // shown to the user as an alert from OnReadCardDataResponse; nothing is returned here.
            ReadCardDataRequest readCardDataRequest = new ReadCardDataRequest
            {
                CardEntryMethods = CardEntry,
                IsForceSwipePinEntry = false
            };

            // Clears any earlier signal, so the wait ends on OnReadCardDataResponse, on another
            // reply that sets the shared handle, or after 10 seconds.
            _actionHandle.Reset();
            DeviceConnector.ReadCardData(readCardDataRequest);
            _actionHandle.WaitOne(DEVICE_REPLY_TIMEOUT_IN_MS);
            // True means the request was sent, not that a card was read.
            return true;
        }

        /// <summary>
        /// Reset the Clover Device
        /// </summary>
        public bool ResetDevice()
        {
            if (!DeviceConnected && !DeviceReady)
            {
                var connectionResponse = CheckConnection();

                if (!connectionResponse)
                {
                    SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                    return false;
                }
            }

            lock (_cloverDeviceStatusLock)
            {
                // UNKNOWN is what the alert shows if the reset reply does not arrive within 10
                // seconds.
                _deviceState = CloverDeviceState.UNKNOWN;
            }

            _actionHandle.Reset();
            DeviceConnector.ResetDevice();
            _actionHandle.WaitOne(DEVICE_REPLY_TIMEOUT_IN_MS);

            // The lock keeps a late status or reset reply from changing the state while the alert
            // text is built.
            lock (_cloverDeviceStatusLock)
            {
                SendAlertNotification("Reset Device: " + _deviceState.ToString(), "Reset Device");
            }
            return true;
        }

        #endregion

        #region ICloverConnectorListener Implementations

        /// <summary>
        /// Called when clover or UI requests that the activity started.
        /// This shows any Clover specific UI.
        /// </summary>
        /// <param name="deviceEvent">The device event</param>
        public void OnDeviceActivityStart(CloverDeviceEvent deviceEvent)
        {
            // Builds one flat white button per input option the device offers, labelled with the
            // option's description. Clicking a button sends its option back through GetHandler.
            if (deviceEvent.InputOptions != null)
            {
                foreach (InputOption io in deviceEvent.InputOptions)
                {
                    System.Windows.Forms.Button customButton = new System.Windows.Forms.Button
                    {
                        FlatStyle = FlatStyle.Flat,
                        BackColor = Color.White,
                        Text = io.description
                    };
                    customButton.Click += GetHandler(io);
                }
            }
        }

        /// <summary>
        /// Called when clover or you UI requests that the activity completed.
        /// </summary>
        /// <param name="deviceEvent">The device event</param>
        public void OnDeviceActivityEnd(CloverDeviceEvent deviceEvent)
        {
            // Network Is Down?
            if ((deviceEvent.EventState.Equals(CloverDeviceEvent.DeviceEventState.DECLINED) || deviceEvent.EventState.Equals(CloverDeviceEvent.DeviceEventState.FAILED)) && deviceEvent.Message.Contains("Network is temporarily unavailable"))
            {
                // The outage event is stored before the host is told, so the failure reply that
                // follows within 500 ms is skipped by SendCloverPaymentResponse and only this
                // message reaches the host.
                lock (_cloverOfflineErrorLock)
                {
                    _previousDeviceError = deviceEvent;
                }
                // ResultCode is the event state's numeric value. EntryMethod is -1, as in the
                // other failure responses.
                CloverPaymentResponse response = new CloverPaymentResponse()
                {
                    ResultCode = ((long)deviceEvent.EventState).ToString(),
                    Message = deviceEvent.Message ?? "FAILED",
                    ResultTxt = deviceEvent.Message ?? "FAILED",
                    IPAddress = IpAddress,
                    Timestamp = DateTime.Now.ToString(),
                    EntryMethod = -1,
                    SerialNumber = SerialNumber
                };
                MessageBus.Send(response);
            }

        }

        /// <summary>
        /// The Exception is set for the UI to display that occurs when a payment or authorization is being processed.
        /// Payment processing Message take precedence.
        /// </summary>
        /// <param name="deviceErrorEvent">CloverDeviceErrorEvent</param>
        public void OnDeviceError(CloverDeviceErrorEvent deviceErrorEvent)
        {
            lock (_cloverResetDeviceLock)
            {
                // Every device error raises an alert unless ResetDeviceWhileClosing set the flag.
                // Under the flag all errors stay silent, and the first one whose message contains
                // "ResetDevice" turns alerts back on without showing itself.
                if (!DisableAlertResetDevice)
                {
                    SendAlertNotification(deviceErrorEvent.Message, "Device Error");
                }
                else if (DisableAlertResetDevice && deviceErrorEvent.Message.Contains("ResetDevice"))
                {
                    DisableAlertResetDevice = false;
                }
            }
        }

        /// <summary>
        /// The response for preAuth
        /// </summary>
        /// <param name="response">Preauth response</param>
        public void OnPreAuthResponse(PreAuthResponse response)
        {
            // Pre-auth and auth replies share the CreditAuth branch, which reads the payment
            // through PaymentResponse.
            SendCloverPaymentResponse("CreditAuth", response);
        }

        /// <summary>
        /// The response of the auth transaction
        /// </summary>
        /// <param name="response">Auth response</param>
        public void OnAuthResponse(AuthResponse response)
        {
            SendCloverPaymentResponse("CreditAuth", response);
        }

        /// <summary>
        /// The response of the tip adjust after auth
        /// </summary>
        /// <param name="response">Tip adjust response</param>
        public void OnTipAdjustAuthResponse(TipAdjustAuthResponse response)
        {
            // Reported as CreditAddTip, so that branch reads the card details from
            // _retrievedPayment, which DoTipAdjust's lookup filled.
            SendCloverPaymentResponse("CreditAddTip", response);
        }

        /// <summary>
        /// The response of the capture of a preauth
        /// </summary>
        /// <param name="response"></param>
        public void OnCapturePreAuthResponse(CapturePreAuthResponse response)
        {
            // Capture replies are handled as CreditForce, using the payment that DoCapture
            // retrieved into _retrievedPayment.
            SendCloverPaymentResponse("CreditForce", response);
        }

        /// <summary>
        /// Response of the signature that was captured, and sends it back to the controller
        /// </summary>
        /// <param name="request">VerifySignatureRequest object</param>
        public void OnVerifySignatureRequest(VerifySignatureRequest request)
        {
            // Asks the host to hide its cancel control once the device reaches signature
            // verification.
            MessageBus.Send(new HideCancel());
            MessageBus.Send(new UpdateProgressLabel() { Text = "Get Signature" });

            Signature = string.Empty;

            if (request.Signature != null)
            {
                // A signature drawn on screen is stored in the results right away. When none came
                // back, the operator is told to check the paper copy, and an empty signature is
                // sent.
                Signature = ParseSignature(request.Signature);
                _easyIntegrator.ResultsFields.Signature = Signature;
            }
            else
            {
                MessageBus.Send(new UpdateProgressLabel() { Text = "Verify Signature on Paper" });
            }

            // The request travels with the message, so the host can later pass it to
            // AcceptSignature or RejectSignature to answer the device.
            MessageBus.Send(new SignatureCaptured() { Signature = Signature, VerifySignatureRequest = request });
        }

        /// <summary>
        /// Not an implemented method
        /// </summary>
        /// <param name="response">Not defined in the api. Open for implementation</param>
        public void OnCloseoutResponse(CloseoutResponse response)
        {
            // 1. No implementation for this feature;
        }

        /// <summary>
        /// Response of the sale transaction
        /// </summary>
        /// <param name="response">Sale response</param>
        public void OnSaleResponse(SaleResponse response)
        {
            // Every sale reply goes to the CreditSale branch, which then relabels the host's
            // TransType as DebitSale or CreditSale.
            SendCloverPaymentResponse("CreditSale", response);
        }

        /// <summary>
        /// Response of the Return Process
        /// </summary>
        /// <param name="response">Return Response</param>
        public void OnManualRefundResponse(ManualRefundResponse response)
        {
            // Manual refunds and payment refunds share the CreditReturn branch, which tells them
            // apart by response type.
            SendCloverPaymentResponse("CreditReturn", response);
        }

        /// <summary>
        /// Response of the Return Process
        /// </summary>
        /// <param name="response">Return Response</param>
        public void OnRefundPaymentResponse(RefundPaymentResponse response)
        {
            SendCloverPaymentResponse("CreditReturn", response);
        }

        /// <summary>
        /// Response of the Void Payment
        /// </summary>
        public void OnVoidPaymentRefundResponse(VoidPaymentRefundResponse response)
        {
            // Not implemented
        }

        /// <summary>
        /// Not an implemented method
        /// </summary>
        /// <param name="message">Not defined in the api. Open for implementation</param>
        public void OnTipAdded(TipAddedMessage message)
        {
            // 1. No implementation for this feature;
        }

        /// <summary>
        /// Void Payment response
        /// </summary>
        /// <param name="response">Void Payment response</param>
        public void OnVoidPaymentResponse(VoidPaymentResponse response)
        {
            // Void replies go to the Void branch, which takes the billing name from the payment
            // DoVoid looked up.
            SendCloverPaymentResponse("Void", response);
        }

        /// <summary>
        /// Sets the connection to true when its saved
        /// </summary>
        public void OnDeviceConnected()
        {
            // Being connected is not enough for CheckConnection; the ready callback must also
            // arrive.
            DeviceConnected = true;
        }

        /// <summary>
        /// Sets the deviceReady and merchantinfo to true; When its been paired
        /// </summary>
        public void OnDeviceReady(MerchantInfo merchantInfo)
        {
            // The serial number the device reports overwrites the configured one and is copied to
            // the integrator, so later responses and Save carry the device's value.
            DeviceReady = true;
            CurrentDeviceMerchantInfo = merchantInfo;
            SerialNumber = CurrentDeviceMerchantInfo.Device.Serial;
            _easyIntegrator.SerialNumberDeviceInfo.SerialNumber = SerialNumber;
        }

        /// <summary>
        /// Sets all the properties to false
        /// </summary>
        public void OnDeviceDisconnected()
        {
            // Clears both flags, so the next request method runs CheckConnection again.
            DeviceConnected = false;
            DeviceReady = false;
            CurrentDeviceMerchantInfo = null;
        }

        /// <summary>
        /// Response of the Card Vaulting Process
        /// </summary>
        /// <param name="response">Returns a card response with the token and masked card number</param>
        public void OnVaultCardResponse(VaultCardResponse response)
        {
            // Vaulting replies go to the CreditSaveCard branch, which uses the id that DoSaveCard
            // generated.
            SendCloverPaymentResponse("CreditSaveCard", response);
        }

        /// <summary>
        /// Not an implemented method
        /// </summary>
        /// <param name="response">RetrievePendingPaymentsResponse</param>
        public void OnRetrievePendingPaymentsResponse(RetrievePendingPaymentsResponse response)
        {
            // 1. No implementation for this feature;
        }

        /// <summary>
        /// Response of the read card data, populates messagebox with the response
        /// </summary>
        /// <param name="response">ReadCardDataResponse</param>
        public void OnReadCardDataResponse(ReadCardDataResponse response)
        {
            var data = string.Empty;

            // Counts the data as present when any of track 1, track 2 or the PAN came back. The
            // alert shows only the masked track text.
            if (response.Success && response.CardData != null && (response.CardData.Track1 != null ||
                                                                   response.CardData.Track2 != null ||
                                                                   response.CardData.Pan != null))
            {
                if (response.CardData.Track1 != null)
                {
                    data += "Track 1: " + response.CardData.MaskedTrack1 + "\n";
                }

                if (response.CardData.Track2 != null)
                {
                    data += "Track 2: " + response.CardData.MaskedTrack2 + "\n";
                }

                if (response.CardData.Pan != null)
                {
                    // Assigns instead of appending, so a present PAN replaces the track lines in
                    // the alert.
                    data = "PAN: " + response.CardData.Pan;
                }
                SendAlertNotification(data, "Card Data Info");
            }
            else
            {
                if (response.Success)
                {
                    data = "Card Data is empty";
                }
                else
                {
                    data = "Failure to read Card";
                }
                // The alert's title is the reason text the device sent with the reply.
                SendAlertNotification(data, response.Reason);
            }
            // Set in every case, so ReadCard's wait ends as soon as this reply is handled.
            _actionHandle.Set();
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="message"></param>
        public void OnPrintManualRefundReceipt(PrintManualRefundReceiptMessage message)
        {
            // No implementation
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="message"></param>
        public void OnPrintManualRefundDeclineReceipt(PrintManualRefundDeclineReceiptMessage message)
        {
            // No implementation
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="message"></param>
        public void OnPrintPaymentReceipt(PrintPaymentReceiptMessage message)
        {
            // No implementation
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="message"></param>
        public void OnPrintPaymentDeclineReceipt(PrintPaymentDeclineReceiptMessage message)
        {
            // No implementation
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="message"></param>
        public void OnPrintPaymentMerchantCopyReceipt(PrintPaymentMerchantCopyReceiptMessage message)
        {
            //No implementation
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="message"></param>
        public void OnPrintRefundPaymentReceipt(PrintRefundPaymentReceiptMessage message)
        {
            // No implementation
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="response"></param>
        public void OnPrintJobStatusResponse(PrintJobStatusResponse response)
        {
            // No implementation
        }

        /// <summary>
        /// No implementation
        /// </summary>
        /// <param name="response"></param>
        public void OnRetrievePrintersResponse(RetrievePrintersResponse response)
        {
            //No implementation
        }

        /// <summary>
        /// Response to the Start Custom Activity call in Device Connector
        /// </summary>
        /// <param name="response"></param>
        public void OnCustomActivityResponse(CustomActivityResponse response)
        {
            // After a software cancel the device was reset, so the late reply is ignored. No
            // signature or cancel message reaches the host, and the cancel handler has already
            // cleared the in-progress flag.
            if (SoftwareCancelOfRequestSignature) return;

            // Saves a signature only when the extension checks report the signature app installed
            // and no cancel click in it. Otherwise the request simply ends with no signature
            // saved.
            if (response.IsTheSignatureAppInstalled(_easyIntegrator) && !response.WasCancelClickedInTheSignatureApp())
            {
                var signatureResponse = Extension.ParsePayloadStringToSignatureResponseObject(response.Payload);
                SaveSignatureFromMessageFromActivity(signatureResponse);
            }

            lock (_cloverTransactionLock)
            {
                // Ends RequestSignature's wait whether or not a signature was saved.
                IsTransactionInProgress = false;
            }
        }

        /// <summary>
        /// Response to the request retrieve device status from device connector
        /// </summary>
        /// <param name="response"></param>
        public void OnRetrieveDeviceStatusResponse(RetrieveDeviceStatusResponse response)
        {
            lock (_cloverDeviceStatusLock)
            {
                _deviceState = response.State;
            }

            // Wakes whichever caller is waiting on the shared handle. With no waiter the signal
            // remains until the next request resets it.
            _actionHandle.Set();
        }

        /// <summary>
        /// When invoke an activity outside of your application and it responds, this function is triggered
        /// </summary>
        /// <param name="response">MessageFromActivity</param>
        public void OnMessageFromActivity(MessageFromActivity response)
        {
            // Parses the same payload as the custom-activity reply, but without the cancel flag
            // and the install checks.
            var signatureResponse = Extension.ParsePayloadStringToSignatureResponseObject(response.Payload);
            SaveSignatureFromMessageFromActivity(signatureResponse);

            lock (_cloverTransactionLock)
            {
                IsTransactionInProgress = false;
            }
        }

        /// <summary>
        /// Response for the Reset device
        /// </summary>
        /// <param name="response"></param>
        public void OnResetDeviceResponse(ResetDeviceResponse response)
        {
            lock (_cloverDeviceStatusLock)
            {
                _deviceState = response.State;
            }

            // Same handshake as the status reply: the state is stored under the lock, then the
            // waiting ResetDevice call is released.
            _actionHandle.Set();
        }

        /// <summary>
        /// Response of the payment lookup
        /// </summary>
        /// <param name="response">RetrievePaymentResponse</param>
        public void OnRetrievePaymentResponse(RetrievePaymentResponse response)
        {
            // A failed lookup stores null. The flag is set either way, so
            // RetrievePaymentFromDevice stops spinning as soon as any reply arrives.
            _retrievedPayment = response.Result == ResponseCode.SUCCESS ? response.Payment : null;
            _paymentLookupComplete = true;
        }

        /// <summary>
        /// Not an implemented Method
        /// </summary>
        /// <param name="request"></param>
        public void OnPrintJobStatusRequest(PrintJobStatusRequest request)
        {
            // No implementation
        }

        /// <summary>
        /// Not an implemented Method
        /// </summary>
        /// <param name="response"></param>
        public void OnDisplayReceiptOptionsResponse(DisplayReceiptOptionsResponse response)
        {
            // No implementation
        }

        /// <summary>
        /// Not an implemented Method
        /// </summary>
        public void OnInvalidStateTransitionResponse(InvalidStateTransitionNotification message)
        {
            // No implementation
        }

        /// <summary>
        /// Not an implemented Method
        /// </summary>
        /// <param name="response"></param>
        public void OnCustomerProvidedData(CustomerProvidedDataEvent response)
        {
            // No implementation
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Generates the child elements required for the handler
        /// </summary>
        /// <param name="io">InputOption object</param>
        /// <returns>Handler</returns>
        public EventHandler GetHandler(InputOption io)
        {
            // Each handler keeps its own InputOption, so clicking a button sends exactly that
            // option to the device.
            return (sender, args) =>
            {
                DeviceConnector.InvokeInputOption(io);
            };
        }

        private string ParseCloverTransactionType(CardTransactionType deviceTransType)
        {
            // Maps the device's card transaction type back to the host's names. AUTH becomes
            // CreditSale, and unlisted types give an empty string, which never equals the
            // non-empty type stored in _lastPayment.
            string transType = string.Empty;
            switch (deviceTransType)
            {
                case CardTransactionType.AUTH:
                    transType = "CreditSale";
                    break;

                case CardTransactionType.PREAUTH:
                    transType = "CreditAuth";
                    break;

                case CardTransactionType.CAPTURE:
                    transType = "CreditForce";
                    break;

                case CardTransactionType.ADJUST:
                    transType = "CreditAddTip";
                    break;

                case CardTransactionType.VOID:
                case CardTransactionType.VOIDRETURN:
                    transType = "Void";
                    break;

                case CardTransactionType.RETURN:
                    transType = "CreditReturn";
                    break;

                case CardTransactionType.BATCHCLOSE:
                    transType = "CloseBatch";
                    break;
            }

            return transType;
        }

        /// <summary>
        /// The confirm payment event, once fired, it goes to the messagebus, for it 
        /// to be read by the EasyIntegrator 
        /// </summary>
        /// <param name="request">ConfirmPaymentRequest</param>
        public void OnConfirmPaymentRequest(ConfirmPaymentRequest request)
        {
            // With no earlier payment on record, there is nothing to compare against, so the
            // payment is accepted without a prompt.
            if (_lastPayment == null)
            {
                DeviceConnector.AcceptPayment(request.Payment);
                return;
            }

            // The confirm request carries the amount without tip, and so does the last payment's
            // Amount (the payment's amount; its tip is kept apart). Example: a last approval of
            // 2000 cents with a 300 tip matches a new 2000-cent payment on the same card.
            var previousPaymentAmount = _lastPayment.Amount;
            // A prompt appears only when transaction type, last four digits, card type and amount
            // all match the last payment; any difference accepts the payment at once. Example: a
            // last CreditSale of 1500 ending 1111 and a new AUTH of 1500 on a card of the same
            // type ending 1111 prompts, while a new amount of 1600 does not.
            if (!string.IsNullOrEmpty(_lastPayment.TransType) && _lastPayment.TransType.Equals(ParseCloverTransactionType(request.Payment.cardTransaction.type)) &&
                !string.IsNullOrEmpty(_lastPayment.Last4) && _lastPayment.Last4.Equals(request.Payment.cardTransaction.last4) &&
                request.Payment.cardTransaction.cardType == _lastPayment.CardType && request.Payment.amount == previousPaymentAmount)
            {
                var confirmMessage = "Confirm Payment";
                var duplicateMessage = string.Empty;

                // Each challenge appends " - " to the title text and its own sentence to the body,
                // comma-separated. Example: a duplicate challenge then an offline challenge give
                // "Confirm Payment -  - Possible Duplicate… transaction?, Offline". With no
                // challenges the prompt still shows and reads only "Confirm Payment".
                for (var x = 0; x < request.Challenges.Count; x++)
                {
                    confirmMessage += " - ";
                    if (!string.IsNullOrEmpty(duplicateMessage))
                    {
                        duplicateMessage += ", ";
                    }
                    var challenge = request.Challenges[x];

                    switch (challenge.type)
                    {
                        case ChallengeType.DUPLICATE_CHALLENGE:
                            // The duplicate's time comes from a fresh device lookup by the last
                            // payment's external id. This blocks the callback for up to 10 seconds
                            // and overwrites the shared _retrievedPayment.
                            _retrievedPayment =
                                RetrievePaymentFromDevice(_lastPayment.ExternalPaymentId);
                            // createdTime is milliseconds since the Unix epoch in UTC and is shown
                            // in local time. Example: 60000 is one minute after the epoch. A lookup
                            // that failed or timed out gives no time, and the sentence ends without one.
                            var convertedTime = _retrievedPayment == null ? string.Empty : " " + new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                                                    .AddMilliseconds(_retrievedPayment.createdTime)
                                                    .ToLocalTime();
                            duplicateMessage +=
                                $"Possible Duplicate{Environment.NewLine}A prior transaction with the same amount and card number was run{convertedTime}. " +
                                $"Would you still like to complete this transaction?";
                            MessageBus.Send(new LogMessage() { Text = "Duplicate check status - " + challenge.message });
                            break;

                        case ChallengeType.OFFLINE_CHALLENGE:
                            duplicateMessage += "Offline";
                            MessageBus.Send(new LogMessage() { Text = "Offline check status - " + challenge.message });
                            break;
                    }
                }
                // No is marked as the default choice. The host calls ConfirmPayment with the
                // operator's answer, passing all challenges of this request.
                MessageBus.Send(new ShowPaymentConfirmation
                {
                    Message = confirmMessage + duplicateMessage,
                    Title = "Confirm Payment",
                    Icon = MessageBoxIcon.Question,
                    NoAsDefaultButton = true,
                    Callback = result => ConfirmPayment(result, request, request.Challenges)
                });
            }
            else
            {
                DeviceConnector.AcceptPayment(request.Payment);
            }
        }

        /// <summary>
        /// Saves the current settings
        /// </summary>
        public void Save()
        {
            // Looks up the same Devices/Pinpads/Clover path that LoadSettings reads.
            _devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            _pinpad = StaticMethods.GetElement(_devices, "Pinpads");
            _element = StaticMethods.GetElement(_pinpad, "Clover");

            StaticMethods.SetAttribute(_element, SUBTYPE, SubType.ToString());
            StaticMethods.SetAttribute(_element, CONNECTIONTYPE, ConnectionType);
            // SerialNumber may now be the value OnDeviceReady reported rather than the configured
            // one.
            StaticMethods.SetAttribute(_element, SERIALNUMBER, SerialNumber);
            StaticMethods.SetAttribute(_element, IPADDRESS, IpAddress);
            StaticMethods.SetAttribute(_element, REMOTEAPPLICATIONID, RemoteApplicationId);
            StaticMethods.SetAttribute(_element, POSNAME, POSName);
            StaticMethods.SetAttribute(_element, PORTNUMBER, PortNumber);
            StaticMethods.SetAttribute(_element, ISLOGGINGENABLED, IsLoggingEnabled.ToString());
            StaticMethods.SetAttribute(_element, LOGLENGTH, LogMessageLength.ToString());
            StaticMethods.SetAttribute(_element, PINGTIMEINSECONDS, PingTimeInSeconds.ToString());
            // The tip mode is written as the number LoadSettings reads: 1 tip provided, 2 on
            // terminal, 3 adjust after sale, 0 no tip (CloverTipMode's order plus one, NO_TIP last).
            StaticMethods.SetAttribute(_element, TIPMODE, (((int)SelectedTipMode + 1) % 4).ToString());
            // Written by enum name, such as ON_SCREEN, which LoadSettings recognizes. An unset
            // value writes an empty string, which reads back as NONE.
            StaticMethods.SetAttribute(_element, SIGNATURELOCATION, SelectedSignatureLocation.ToString());
            StaticMethods.SetAttribute(_element, DISABLECASHBACK, DisableCashback.ToString());
            StaticMethods.SetAttribute(_element, DISABLERESTARTFAILEDTXN, DisableRestartFailedTxn.ToString());
            StaticMethods.SetAttribute(_element, DISABLEPRINTING, DisablePrinting.ToString());
            StaticMethods.SetAttribute(_element, DISABLERECEIPTOPTIONS, DisableReceiptOptions.ToString());
            StaticMethods.SetAttribute(_element, DISABLEDUPLICATECHECKING, DisableDuplicateChecking.ToString());
            StaticMethods.SetAttribute(_element, AUTOACCEPTSIGNATURE, AutoAcceptSignature.ToString());
            StaticMethods.SetAttribute(_element, AUTOACCEPTPAYMENTS, AutoAcceptPayments.ToString());
            StaticMethods.SetAttribute(_element, REQUIREVOICEAUTH, RequireVoiceAuthOnCreditForce.ToString());
            StaticMethods.SetAttribute(_element, TRANSACTIONTIMEOUT, TransactionTimeoutInSeconds.ToString());
            StaticMethods.SetAttribute(_element, CARDENTRY, CardEntry.ToString());
            StaticMethods.SetAttribute(_element, CARDNOTPRESENT, CardNotPresent.ToString());
            // The pairing token and PIN are stored in CloverProperties instead; see
            // OnPairingSuccess and OnPairingState.
            StaticMethods.SetAttribute(_element, ISSECURECONNECTION, IsSecureConnection.ToString());

            // Passes the updated document root back through the integrator's SetParams.
            _easyIntegrator.SetParams(_easyIntegrator.DocParams.DocumentElement, true);
        }

        private void CancelCurrentTransaction()
        {
            // Before a connector exists there is nothing to cancel.
            if (DeviceConnector == null) return;

            InputOption io = new InputOption();
            // Sends an ESC key press as an input option, the same as pressing ESC on the device.
            io.keyPress = KeyPress.ESC;
            DeviceConnector.InvokeInputOption(io);

            // When the transaction defaults to manual entry, the host also gets a "Transaction
            // Cancelled" response directly.
            if (DefaultToManual)
            {
                DefaultToManual = false;
                MessageBus.Send(new CloverPaymentResponse() { ResultTxt = "Transaction Cancelled", Timestamp = DateTime.Now.ToString(), SerialNumber = SerialNumber });
            }
        }

        /// <summary>
        /// Loads the initial configuration
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                _devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
                _pinpad = StaticMethods.GetElement(_devices, "Pinpads");
                _element = StaticMethods.GetElement(_pinpad, "Clover");

                // Text that does not parse as a device type leaves SubType at its previous value.
                if (Enum.TryParse(StaticMethods.GetField(_element, SUBTYPE), out CloverDeviceType parseResult))
                {
                    SubType = parseResult;
                }

                // ConnectionType falls back to the text "IPAddress" when the attribute is missing.
                ConnectionType = StaticMethods.GetField(_element, CONNECTIONTYPE, IPADDRESS);
                SerialNumber = StaticMethods.GetField(_element, SERIALNUMBER);
                IpAddress = StaticMethods.GetField(_element, IPADDRESS);
                RemoteApplicationId = StaticMethods.GetField(_element, REMOTEAPPLICATIONID);
                POSName = StaticMethods.GetField(_element, POSNAME);
                PortNumber = StaticMethods.GetField(_element, PORTNUMBER);
                IsLoggingEnabled = StaticMethods.GetBoolField(_element, ISLOGGINGENABLED, false);
                LogMessageLength = StaticMethods.GetIntField(_element, LOGLENGTH);
                PingTimeInSeconds = StaticMethods.GetIntField(_element, PINGTIMEINSECONDS);
                // Pairing values come from the user settings store, not from the XML element.
                PairingAuthToken = Properties.CloverProperties.Default.PairingAuthToken;
                PairingSecurityPin = Properties.CloverProperties.Default.PairingSecurityPin;

                // A missing or unknown number gives NO_TIP. The numbers match what Save writes, so
                // a saved mode reads back unchanged.
                switch (StaticMethods.GetIntField(_element, TIPMODE, 0))
                {
                    case 1:
                        SelectedTipMode = CloverTipMode.TIP_PROVIDED;
                        break;

                    case 2:
                        SelectedTipMode = CloverTipMode.ON_TERMINAL;
                        break;

                    case 3:
                        SelectedTipMode = CloverTipMode.ADJUST_AFTER_SALE;
                        break;

                    default:
                        SelectedTipMode = CloverTipMode.NO_TIP;
                        break;
                }

                // "Screen" and "Paper", the settings panel's "OnScreen" and what Save writes
                // ("ON_SCREEN", "ON_PAPER"), in exactly that case, are recognized; anything else
                // means NONE.
                switch (StaticMethods.GetField(_element, SIGNATURELOCATION))
                {
                    case "Screen":
                    case "OnScreen":
                    case "ON_SCREEN":
                        SelectedSignatureLocation = DataEntryLocation.ON_SCREEN;
                        break;

                    case "Paper":
                    case "ON_PAPER":
                        SelectedSignatureLocation = DataEntryLocation.ON_PAPER;
                        break;

                    default:
                        SelectedSignatureLocation = DataEntryLocation.NONE;
                        break;
                }

                IsSecureConnection = StaticMethods.GetBoolField(_element, ISSECURECONNECTION, true);
                DisableCashback = StaticMethods.GetBoolField(_element, DISABLECASHBACK, false);
                DisableRestartFailedTxn = StaticMethods.GetBoolField(_element, DISABLERESTARTFAILEDTXN, false);
                DisablePrinting = StaticMethods.GetBoolField(_element, DISABLEPRINTING, false);
                DisableReceiptOptions = StaticMethods.GetBoolField(_element, DISABLERECEIPTOPTIONS, false);
                DisableDuplicateChecking = StaticMethods.GetBoolField(_element, DISABLEDUPLICATECHECKING, false);
                AutoAcceptSignature = StaticMethods.GetBoolField(_element, AUTOACCEPTSIGNATURE, false);
                AutoAcceptPayments = StaticMethods.GetBoolField(_element, AUTOACCEPTPAYMENTS, false);
                // Voice authorization on CreditForce is required unless the attribute says false.
                RequireVoiceAuthOnCreditForce = StaticMethods.GetBoolField(_element, REQUIREVOICEAUTH, true);
                TransactionTimeoutInSeconds = StaticMethods.GetIntField(_element, TRANSACTIONTIMEOUT, 0);
                // Zero, whether stored or missing, becomes 60 seconds, the bound for every
                // transaction wait.
                if (TransactionTimeoutInSeconds == 0) TransactionTimeoutInSeconds = 60;
                // A missing value is read as null, which Convert.ToInt32 gives 0 for. Non-numeric
                // text throws and ends loading through the catch.
                CardEntry = Convert.ToInt32(StaticMethods.GetField(_element, CARDENTRY, null));
                CardNotPresent = StaticMethods.GetBoolField(_element, CARDNOTPRESENT, false);
                _tokenMethod = StaticMethods.GetIntField(_element, TOKENMETHOD, TRANSARMOR_TOKEN_METHOD); // default to transarmor for backwards compatibility
                // Only token method 2 turns GetToken on.
                GetToken = _tokenMethod == GATEWAY_TOKEN_METHOD;
                // The configured tip amount is written into the shared TransFields, where DoSale
                // reads it back in TIP_PROVIDED mode unless something changes it first.
                _easyIntegrator.TransFields.AmountTip = StaticMethods.GetDecimalField(_element, TIPAMOUNT);
                SignatureThreshold = StaticMethods.GetIntField(_element, SIGNATURETHRESHOLD);

                // Dictionary.Add throws on an existing key. This runs once, from the constructor,
                // on an empty dictionary.
                RegionalExtras.Add(FISCAL_INVOICE_NUMBER_KEY, StaticMethods.GetField(_element, FISCAL_INVOICE_NUMBER_KEY));
                RegionalExtras.Add(INSTALLMENT_PLAN_KEY, StaticMethods.GetField(_element, INSTALLMENT_PLAN_KEY));

                CustomTipsAllowed = StaticMethods.GetBoolField(_element, ISCUSTOMTIPENABLED, false);

                // Enabled slots are added in order 1 to 4. Each suggestion's id is its slot's
                // attribute name, for example TipSuggestion2.
                if (CustomTipsAllowed)
                {
                    if (StaticMethods.GetBoolField(_element, ISTIP1ENABLED))
                    {
                        TipSuggestions.Add(new TipSuggestion
                        {
                            percentage = StaticMethods.GetIntField(_element, TIPSUGGESTION1),
                            name = StaticMethods.GetField(_element, TIPMESSAGE1),
                            id = TIPSUGGESTION1
                        });
                    }

                    if (StaticMethods.GetBoolField(_element, ISTIP2ENABLED))
                    {
                        TipSuggestions.Add(new TipSuggestion
                        {
                            percentage = StaticMethods.GetIntField(_element, TIPSUGGESTION2),
                            name = StaticMethods.GetField(_element, TIPMESSAGE2),
                            id = TIPSUGGESTION2
                        });
                    }

                    if (StaticMethods.GetBoolField(_element, ISTIP3ENABLED))
                    {
                        TipSuggestions.Add(new TipSuggestion
                        {
                            percentage = StaticMethods.GetIntField(_element, TIPSUGGESTION3),
                            name = StaticMethods.GetField(_element, TIPMESSAGE3),
                            id = TIPSUGGESTION3
                        });
                    }

                    if (StaticMethods.GetBoolField(_element, ISTIP4ENABLED))
                    {
                        TipSuggestions.Add(new TipSuggestion
                        {
                            percentage = StaticMethods.GetIntField(_element, TIPSUGGESTION4),
                            name = StaticMethods.GetField(_element, TIPMESSAGE4),
                            id = TIPSUGGESTION4,
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception stops loading at that point. Values already read stay, the rest
                // keep their defaults, and only the message is logged.
                _easyIntegrator.Log.log("Exception in Clover.LoadNewSettings() : " + exception.Message);
            }
        }

        private void OnPairingCode(string pairingCode)
        {
            // Shows the code that must be typed on the device. A silent device shows nothing.
            SendAlertNotification("Enter this code on the Clover: " + pairingCode, "Pairing Token");
        }

        private void OnPairingSuccess(string pairingAuthToken)
        {
            // Keeps the token in memory for the next configuration and in the settings store for
            // later runs, and marks the device activated.
            PairingAuthToken = pairingAuthToken;
            IsActivated = true;
            Properties.CloverProperties.Default.PairingAuthToken = pairingAuthToken;
            Properties.CloverProperties.Default.Save();
        }

        private void OnPairingState(string state, string message)
        {
            // Only the AUTHENTICATING state carries the security PIN in its message, and other
            // states are ignored.
            if (state == "AUTHENTICATING")
            {
                PairingSecurityPin = message;
                SendAlertNotification(message, "Pairing PIN");
                Properties.CloverProperties.Default.PairingSecurityPin = message;
                Properties.CloverProperties.Default.Save();
            }
        }

        /// <summary>
        /// Intializes the connection to the pinpad
        /// </summary>
        private void IntializeConnection()
        {
            try
            {
                if (CommType.Equals(CloverCommType.TCP))
                {
                    // A TCP connection uses a WebSocket URL built from scheme, address, port and
                    // path.
                    var protocol = IsSecureConnection ? DEFAULT_NETWORK_PROTOCOL : UNSECURE_NETWORK_PROTOCOL;
                    var hyperlink = protocol + IpAddress + ":" + PortNumber + "/" + DEFAULT_APPLICATION_ID;
                    // For serial-number connections, the IpAddress text in the URL is replaced by
                    // the serial host name. Example: serial ABC123 puts Clover-ABC123.local. where
                    // the address stood.
                    string tcpAddress = ConnectionType.Equals(SERIALNUMBER) ? SERIALNUMBER_ENDPOINT.Replace("<SN>", SerialNumber) : string.Empty;
                    hyperlink = ConnectionType.Equals(SERIALNUMBER) ? hyperlink.Replace(IpAddress, tcpAddress) : hyperlink;

                    SelectedConnectionConfig = new WebSocketCloverDeviceConfiguration(hyperlink, RemoteApplicationId,
                        // this enables logging (and tells Clover to include debug info)
                        IsLoggingEnabled,
                        // used in case of network issues
                        PingTimeInSeconds, POSName,
                        // serial number of device or 'null'
                        SerialNumber, PairingAuthToken,
                        // callbacks for the pairing events
                        PairingCodeHandler,
                        PairingSuccessHandler,
                        PairingStateHandler);
                }

                else if (CommType.Equals(CloverCommType.USB))
                {
                    // A USB connection uses DeviceId instead of a URL and passes no pairing
                    // handlers.
                    SelectedConnectionConfig = new USBCloverDeviceConfiguration(DeviceId, RemoteApplicationId, POSName,
                        SerialNumber, IsLoggingEnabled, PingTimeInSeconds, false);
                }

                // Any earlier connector is detached and disposed first. OnDeviceDisconnected
                // clears the flags, so CheckConnection waits for the new connector's callbacks.
                if (DeviceConnector != null)
                {
                    DeviceConnector.RemoveCloverConnectorListener(this);
                    OnDeviceDisconnected();
                    DeviceConnector.Dispose();
                }

                // This sets the url/configuration for read and write connections for clover
                DeviceConnector = CloverConnectorFactory.createICloverConnector(SelectedConnectionConfig);

                // Adds all the handlers of the available device events
                DeviceConnector.AddCloverConnectorListener(this);

                // Opens the connection to the clover device
                DeviceConnector.InitializeConnection();

                // The new connector is shared back with the integrator, the reverse of the
                // constructor's adoption.
                if (_easyIntegrator is EasyIntegrator integrator)
                {
                    integrator.DeviceConnector = DeviceConnector;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller learns of them only through
                // CheckConnection's wait on the connected and ready flags.
                _easyIntegrator.Log.log("Exception in Clover.IntializeConnection() : " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the connection result to the waiting transaction screen.
        /// </summary>
        /// <param name="message"></param>
        private void SendAlertNotification(string message, string title)
        {
            // A silent device suppresses every alert from this class, including connection errors,
            // while responses on MessageBus are still sent.
            if (!_easyIntegrator.SilentDevice)
            {
                MessageBus.Send(new ShowAlertMessage() { Message = message, Message2 = title });
            }
        }

        private TransactionDetails GetTransactionFromTsl()
        {
            // Looks up the transaction by OriginalUniqueTransRef. On a miss it sends a FAILED
            // response quoting UniqueTransRef and returns null, and DoSale and DoAuth then still
            // send their request, only without a vaulted card.
            var transaction = _tslClass.GetTransaction(_easyIntegrator.TransFields?.OriginalUniqueTransRef);

            if (transaction == null)
            {
                MessageBus.Send(new CloverPaymentResponse()
                {
                    ResultTxt = "FAILED",
                    Message = "Unable to find original transaction. UniqueTransRef: " +
                              _easyIntegrator.TransFields.UniqueTransRef,
                    ApprovedAmount = "0",
                    Timestamp = DateTime.Now.ToString(),
                    SerialNumber = SerialNumber
                });
            }

            return transaction;
        }

        /// <summary>
        /// Sales transaction using clover
        /// </summary>
        private void DoSale()
        {
            bool isVaultToken = false;
            TransactionDetails currentTransaction = null;

            // A UniqueTransRef without "-" is treated as a saved-card token: signature capture is
            // turned off, and the earlier transaction supplies the card details. A reference
            // containing "-" runs as a normal card-present sale.
            if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.UniqueTransRef) && !_easyIntegrator.TransFields.UniqueTransRef.Contains("-"))
            {
                isVaultToken = true;
                RequestSignatureCapture = false;
                currentTransaction = GetTransactionFromTsl();
            }

            // TaxAmount is Level2Tax in cents, cut by the long cast. Example: 1.239 becomes 123.
            SaleRequest saleRequest = new SaleRequest
            {
                ExternalId = GenerateExternalId(),
                CardEntryMethods = CardEntry,
                CardNotPresent = CardNotPresent,
                TipMode = GetTipMode(),
                TipAmount = 0,
                SignatureThreshold = SignatureThreshold,
                SignatureEntryLocation = SelectedSignatureLocation,
                TipSuggestions = TipSuggestions,
                TaxAmount = (long)(_easyIntegrator.TransFields.Level2Tax * 100),
                DisableCashback = DisableCashback,
                DisableRestartTransactionOnFail = DisableRestartFailedTxn,
                DisablePrinting = DisablePrinting,
                DisableReceiptSelection = DisableReceiptOptions,
                DisableDuplicateChecking = DisableDuplicateChecking,
                AutoAcceptSignature = AutoAcceptSignature,
                AutoAcceptPaymentConfirmations = AutoAcceptPayments,
                AllowOfflinePayment = AllowOffline,
                ForceOfflinePayment = ForceOffline
            };

            // A tip goes to the device only in TIP_PROVIDED mode, taken from AmountTip in cents.
            if (SelectedTipMode == CloverTipMode.TIP_PROVIDED)
            {
                saleRequest.TipAmount = (long)(_easyIntegrator.TransFields.AmountTip * 100);
            }

            // The amount is the total minus the tip, both in cents. Example: a total of 25.00 with
            // a tip of 3.00 in TIP_PROVIDED mode gives TipAmount 300 and Amount 2200; in other
            // modes TipAmount is 0 and Amount 2500.
            saleRequest.Amount = (long)((_easyIntegrator.TransFields.AmountTotal * 100) - saleRequest.TipAmount.Value);

            foreach (var extra in RegionalExtras)
            {
                saleRequest.RegionalExtras[extra.Key] = extra.Value;
            }

            // The tippable base equals the amount without the tip.
            saleRequest.TippableAmount = saleRequest.Amount;

            if (isVaultToken && currentTransaction != null)
            {
                // Rebuilds the card from the stored transaction and uses the token as the
                // reference. last4 is the last four characters of the masked account, so
                // "************1234" gives "1234".
                saleRequest.VaultedCard = new VaultedCard
                {
                    cardholderName = currentTransaction.BillingName,
                    first6 = currentTransaction.First6Digits,
                    last4 = currentTransaction.MaskedAccount.Substring(currentTransaction.MaskedAccount.Length - 4),
                    expirationDate = currentTransaction.AccountExpiryDate,
                    token = _easyIntegrator.TransFields.UniqueTransRef
                };
            }

            MessageBus.Send(new UpdateProgressLabel { Text = "Processing on Terminal: Waiting for Customer", IsWaitingMessage = true });
            DeviceConnector.Sale(saleRequest);

            // Waits until a response callback clears the flag or TransactionTimeoutInSeconds
            // passes, then falls back to the timeout lookup.
            SpinWait.SpinUntil(() => !IsTransactionInProgress, TransactionTimeoutInSeconds * 1000);
            if (IsTransactionInProgress)
            {
                HandleTimedOutTransaction();
            }
        }

        /// <summary>
        /// Authorization Transaction
        /// </summary>
        private void DoAuth()
        {
            bool isVaultToken = false;
            TransactionDetails currentTransaction = null;


            if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.UniqueTransRef) && !_easyIntegrator.TransFields.UniqueTransRef.Contains("-"))
            {
                isVaultToken = true;
                RequestSignatureCapture = false;
                currentTransaction = GetTransactionFromTsl();
            }

            // Same flow as DoSale, but the whole total goes out as Amount with no tip mode or tip
            // amount, so DoTipAdjust can add the tip later.
            AuthRequest authRequest = new AuthRequest
            {
                ExternalId = GenerateExternalId(),
                CardEntryMethods = CardEntry,
                CardNotPresent = CardNotPresent,
                Amount = (long)(_easyIntegrator.TransFields.AmountTotal * 100),
                SignatureThreshold = SignatureThreshold,
                SignatureEntryLocation = SelectedSignatureLocation,
                TipSuggestions = TipSuggestions,
                TaxAmount = (long)(_easyIntegrator.TransFields.Level2Tax * 100),
                DisableCashback = DisableCashback,
                DisableRestartTransactionOnFail = DisableRestartFailedTxn,
                DisablePrinting = DisablePrinting,
                DisableReceiptSelection = DisableReceiptOptions,
                DisableDuplicateChecking = DisableDuplicateChecking,
                AutoAcceptSignature = AutoAcceptSignature,
                AutoAcceptPaymentConfirmations = AutoAcceptPayments,
                AllowOfflinePayment = AllowOffline,
                ForceOfflinePayment = ForceOffline
            };

            foreach (var extra in RegionalExtras)
            {
                authRequest.RegionalExtras[extra.Key] = extra.Value;
            }

            authRequest.TippableAmount = authRequest.Amount;

            if (isVaultToken && currentTransaction != null)
            {
                authRequest.VaultedCard = new VaultedCard
                {
                    cardholderName = currentTransaction.BillingName,
                    first6 = currentTransaction.First6Digits,
                    last4 = currentTransaction.MaskedAccount.Substring(currentTransaction.MaskedAccount.Length - 4),
                    expirationDate = currentTransaction.AccountExpiryDate,
                    token = _easyIntegrator.TransFields.UniqueTransRef
                };
            }

            MessageBus.Send(new UpdateProgressLabel { Text = "Processing on Terminal: Waiting for Customer", IsWaitingMessage = true });
            DeviceConnector.Auth(authRequest);

            SpinWait.SpinUntil(() => !IsTransactionInProgress, TransactionTimeoutInSeconds * 1000);
            if (IsTransactionInProgress)
            {
                HandleTimedOutTransaction();
            }
        }

        /// <summary>
        /// Return Transaction
        /// </summary>
        private void DoReturn()
        {
            // The original payment id comes from the stored transaction only for token references.
            // Otherwise payId is empty, the lookup is skipped, and the return becomes a manual
            // refund.
            string payId = GetPaymentID();

            Payment payment = RetrievePaymentFromDevice(payId);

            if (payment != null)
            {
                // A requested amount at or above the original gives a full refund with Amount 0. A
                // smaller one gives a partial refund. Example: with an original of 2500, a request
                // of 25.00 is a full refund, and 10.00 sends Amount 1000 with FullRefund false.
                var refund = new RefundPaymentRequest
                {
                    PaymentId = payment.id,
                    OrderId = payment.order.id,
                    Amount = (long)((_easyIntegrator.TransFields.AmountTotal * 100)) >= payment.amount ? 0 : (long)(_easyIntegrator.TransFields.AmountTotal * 100),
                    FullRefund = (long)((_easyIntegrator.TransFields.AmountTotal * 100)) >= payment.amount,
                    DisablePrinting = DisablePrinting,
                    DisableReceiptSelection = DisableReceiptOptions
                };

                foreach (var extra in RegionalExtras)
                {
                    refund.Extras[extra.Key] = extra.Value;
                }

                DeviceConnector.RefundPayment(refund);
            }
            else
            {
                // The manual refund asks the device to read a card for the whole total, with no
                // link to an earlier payment.
                var manualRefund = new ManualRefundRequest
                {
                    ExternalId = GenerateExternalId(),
                    CardEntryMethods = CardEntry,
                    CardNotPresent = CardNotPresent,
                    Amount = (long)(_easyIntegrator.TransFields.AmountTotal * 100),
                    DisableRestartTransactionOnFail = DisableRestartFailedTxn,
                    DisablePrinting = DisablePrinting,
                    DisableReceiptSelection = DisableReceiptOptions,
                    DisableDuplicateChecking = DisableDuplicateChecking,
                    AutoAcceptPaymentConfirmations = AutoAcceptPayments
                };

                DeviceConnector.ManualRefund(manualRefund);
            }
            // For returns, the progress label goes out after the request, unlike sale and auth.
            MessageBus.Send(new UpdateProgressLabel { Text = "Processing on Terminal: Waiting for Customer", IsWaitingMessage = true });

            SpinWait.SpinUntil(() => !IsTransactionInProgress, TransactionTimeoutInSeconds * 1000);
            if (IsTransactionInProgress)
            {
                HandleTimedOutTransaction();
            }
        }

        /// <summary>
        /// Invoke to tip adjust after a auth has been sent back
        /// for signature
        /// </summary>
        private void DoTipAdjust()
        {
            // Tip adjusts apply only to auths made in ADJUST_AFTER_SALE mode; in any other mode
            // the request fails at once.
            if (SelectedTipMode != CloverTipMode.ADJUST_AFTER_SALE)
            {
                MessageBus.Send(new CloverPaymentResponse()
                {
                    ResultTxt = "FAILED",
                    Message = "CreditAddTip not allowed",
                    ApprovedAmount = "0",
                    IsTokenTransaction = true,
                    Timestamp = DateTime.Now.ToString(),
                    SerialNumber = SerialNumber
                });
                return;
            }

            var payId = string.Empty;
            TransactionDetails transaction = null;

            if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.UniqueTransRef) && !_easyIntegrator.TransFields.UniqueTransRef.Contains("-"))
            {
                transaction = GetTransactionFromTsl();
                payId = transaction?.CloverPaymentID.Trim();
            }

            // With no token reference payId is empty, no lookup runs, and the request fails below.
            Payment payment = RetrievePaymentFromDevice(payId);

            if (payment == null)
            {
                MessageBus.Send(new CloverPaymentResponse()
                {
                    ResultTxt = "FAILED",
                    Message = "Unable to find original transaction. ExternalPaymentID: " + payId,
                    ApprovedAmount = "0",
                    IsTokenTransaction = true,
                    Timestamp = DateTime.Now.ToString(),
                    SerialNumber = SerialNumber
                });
                return;
            }

            // The tip is the new total minus the original amount, in cents. Example: an original
            // of 2000 and a new total of 23.50 give a tip of 350; a total below the original gives
            // a negative tip.
            TipAdjustAuthRequest tipAdjust = new TipAdjustAuthRequest
            {
                PaymentID = payment.id,
                OrderID = payment.order.id,
                TipAmount = (long)(_easyIntegrator.TransFields.AmountTotal * 100) - payment.amount
            };

            DeviceConnector.TipAdjustAuth(tipAdjust);

            SpinWait.SpinUntil(() => !IsTransactionInProgress, TransactionTimeoutInSeconds * 1000);
            if (IsTransactionInProgress)
            {
                HandleTimedOutTransaction();
            }
        }

        /// <summary>
        /// PreAuth Transaction
        /// </summary>
        private void DoPreAuth()
        {
            // A pre-auth sends the whole total with no tip, signature or tip settings. Its reply
            // comes back through OnPreAuthResponse as CreditAuth.
            PreAuthRequest preAuthRequest = new PreAuthRequest
            {
                ExternalId = GenerateExternalId(),
                Amount = (long)(_easyIntegrator.TransFields.AmountTotal * 100),
                CardEntryMethods = CardEntry,
                CardNotPresent = CardNotPresent,
                DisablePrinting = DisablePrinting,
                DisableRestartTransactionOnFail = DisableRestartFailedTxn,
                DisableReceiptSelection = DisableReceiptOptions,
                DisableDuplicateChecking = DisableDuplicateChecking,
                AutoAcceptPaymentConfirmations = AutoAcceptPayments
            };

            MessageBus.Send(new UpdateProgressLabel { Text = "Processing on Terminal: Waiting for Customer", IsWaitingMessage = true });
            DeviceConnector.PreAuth(preAuthRequest);

            SpinWait.SpinUntil(() => !IsTransactionInProgress, TransactionTimeoutInSeconds * 1000);
            if (IsTransactionInProgress)
            {
                HandleTimedOutTransaction();
            }
        }

        /// <summary>
        /// Void Transaction
        /// </summary>
        private void DoVoid()
        {
            var payId = string.Empty;
            TransactionDetails transaction = null;

            // Only token-style references are looked up. Without one, payId is empty and the
            // lookup below returns null.
            if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.UniqueTransRef) && !_easyIntegrator.TransFields.UniqueTransRef.Contains("-"))
            {
                transaction = GetTransactionFromTsl();
                payId = transaction?.CloverPaymentID.Trim();
            }

            Payment payment = RetrievePaymentFromDevice(payId);
            if (payment == null)
            {
                // With no device payment but a stored adjustment type of 1, the host is told the
                // payment was already voided, using the stored card details.
                if (transaction?.AdjustmentTypeId == 1)
                {
                    MessageBus.Send(new CloverPaymentResponse()
                    {
                        ApprovedAmount = "0",
                        Message = "ALREADY VOIDED",
                        RefNum = payId.Substring(0, 10) ?? "",
                        CloverPaymentID = payId,
                        First6DigitsAccountNumber = transaction.First6Digits,
                        ResultTxt = "ALREADY VOIDED",
                        Timestamp = DateTime.Now.ToString(CultureInfo.InvariantCulture),
                        BillingName = transaction.BillingName,
                        Last4DigitsAccountNumber = transaction.MaskedAccount,
                        IsTokenTransaction = true,
                        AccountExpiryDate = transaction.AccountExpiryDate,
                        CardType = transaction.AccountCardType,
                        IPAddress = IpAddress,
                        SerialNumber = SerialNumber
                    });
                }
                else
                    MessageBus.Send(new CloverPaymentResponse()
                    {
                        ResultTxt = "FAILED",
                        Message = "Unable to find original transaction. ExternalPaymentID: " + payId,
                        ApprovedAmount = "0",
                        IsTokenTransaction = true,
                        Timestamp = DateTime.Now.ToString(),
                        SerialNumber = SerialNumber
                    });
                return;
            }
            // A payment the device already marks VOIDED is reported as already voided, and no void
            // request is sent.
            if (payment.result == Result.VOIDED)
            {
                MessageBus.Send(new CloverPaymentResponse()
                {
                    ApprovedAmount = "0",
                    Message = "ALREADY VOIDED",
                    RefNum = payId?.Substring(0, 10) ?? "",
                    CloverPaymentID = payId,
                    First6DigitsAccountNumber = payment.cardTransaction.first6,
                    ResultCode = payment.result.ToString(),
                    ResultTxt = "ALREADY VOIDED",
                    Timestamp = DateTime.Now.ToString(CultureInfo.InvariantCulture),
                    BillingName = payment.cardTransaction.cardholderName,
                    Last4DigitsAccountNumber = payment.cardTransaction.last4,
                    IsTokenTransaction = true,
                    AccountExpiryDate = payment.cardTransaction.vaultedCard?.expirationDate,
                    CardType = payment.cardTransaction.cardType.ToString(),
                    IPAddress = IpAddress,
                    SerialNumber = SerialNumber
                });
            }
            else
            {
                // The void waits only for the 10-second reply bound instead of the transaction
                // timeout, and no timeout lookup follows.
                VoidPaymentRequest voidRequest = new VoidPaymentRequest()
                {
                    PaymentId = payment.id,
                    OrderId = payment.order.id,
                    VoidReason = "USER_CANCEL"
                };

                DeviceConnector.VoidPayment(voidRequest);
                SpinWait.SpinUntil(() => !IsTransactionInProgress, DEVICE_REPLY_TIMEOUT_IN_MS);
            }
        }

        /// <summary>
        /// Force Transaction
        /// </summary>
        private void DoForce()
        {
            // With an original reference, a force captures that pre-auth. Without one, it runs as
            // a sale forced offline.
            if (!string.IsNullOrEmpty(_easyIntegrator.TransFields.OriginalUniqueTransRef))
            {
                DoCapture();
            }
            else
            {
                // Unless voice auth is turned off, a force without an approval number is refused
                // before anything is sent.
                if (RequireVoiceAuthOnCreditForce && string.IsNullOrEmpty(_easyIntegrator.TransFields.ApprovalNumber))
                {
                    MessageBus.Send(new LogMessage { Text = "Error:EmvScreenViewModel.cs:EmvScreenViewModel():  Current Settings do not allow Credit Force transaction without voice authorization.  " });
                    MessageBus.Send(new CloverPaymentResponse { ResultTxt = "FAILED", Message = "Voice Authorization is required for CreditForce.", ApprovedAmount = "0", Timestamp = DateTime.Now.ToString(), SerialNumber = SerialNumber });
                    return;
                }

                // The offline flags are saved and restored around DoSale, which copies them into
                // the request, and they return to their old values once the sale wait ends.
                var origForceOffline = ForceOffline;
                var origAllowOffline = AllowOffline;
                ForceOffline = true;
                AllowOffline = true;
                DoSale();
                ForceOffline = origForceOffline;
                AllowOffline = origAllowOffline;
            }
        }

        /// <summary>
        /// Capture Transaction
        /// </summary>
        private void DoCapture()
        {
            string payId = GetPaymentID();

            Payment payment = RetrievePaymentFromDevice(payId);
            if (payment == null)
            {
                MessageBus.Send(new CloverPaymentResponse()
                {
                    ResultTxt = "FAILED",
                    Message = "Unable to find original transaction. ExternalPaymentID: " + payId,
                    ApprovedAmount = "0",
                    Timestamp = DateTime.Now.ToString(CultureInfo.InvariantCulture),
                    SerialNumber = SerialNumber
                });
                return;
            }

            CapturePreAuthRequest capturePreAuthRequest = new CapturePreAuthRequest
            {
                PaymentID = payment.id,
                TipAmount = (long)(_easyIntegrator.TransFields.AmountTip * 100)
            };
            // The captured amount excludes the tip. Example: a total of 30.00 with a tip of 5.00
            // gives Amount 2500 and TipAmount 500.
            capturePreAuthRequest.Amount = (long)(_easyIntegrator.TransFields.AmountTotal * 100) - capturePreAuthRequest.TipAmount;

            DeviceConnector.CapturePreAuth(capturePreAuthRequest);
            // Waits only for the 10-second reply bound, with no timeout lookup afterwards.
            SpinWait.SpinUntil(() => !IsTransactionInProgress, DEVICE_REPLY_TIMEOUT_IN_MS);
        }

        /// <summary>
        /// Save card Transaction
        /// </summary>
        private void DoSaveCard()
        {
            // The generated id is kept in _currentExternalId, which the CreditSaveCard response
            // uses as payment id and reference. Nothing waits here; the reply callback clears the
            // in-progress flag.
            GenerateExternalId();
            DeviceConnector.VaultCard(CardEntry);
        }

        private void HandleTimedOutTransaction()
        {
            // CheckConnection rebuilds the connector and waits up to 60 seconds. If the device is
            // gone, the host gets the connection error instead of a timeout.
            if (!CheckConnection())
            {
                SendAlertNotification(Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, Errors.Device_connection_error);
                IsTransactionInProgress = false;
                CloverPaymentResponse response = new CloverPaymentResponse() { Message = Errors.Device_connection_error, ResultTxt = Errors.Clover_connection_error + Environment.NewLine + Errors.Clover_check_snpd_app, IPAddress = IpAddress, Timestamp = DateTime.Now.ToString(), SerialNumber = SerialNumber };
                MessageBus.Send(response);
                return;
            }

            CancelCurrentTransaction(); // Stop whatever else is happening (hope for the best)
            var retrievedPayment = RetrievePaymentFromDevice(_currentExternalId);

            // A successful payment found under the current id is reported as an approved
            // CreditSale, whatever the original type. Anything else, including a null id, gives
            // the timeout failure.
            if (retrievedPayment != null && retrievedPayment.result == Result.SUCCESS)
            {
                var transType = "CreditSale";
                var response = new SaleResponse
                {
                    Success = true,
                    Payment = retrievedPayment
                };

                SendCloverPaymentResponse(transType, response);
            }
            else
            {
                MessageBus.Send(new CloverPaymentResponse
                {
                    ResultTxt = "FAILED",
                    Message =
                        "Transaction timed out and no response was recieved. Please look up the transaction on the Clover device to see if it processed.",
                    ApprovedAmount = "0",
                    Timestamp = DateTime.Now.ToString(),
                    SerialNumber = SerialNumber
                });
            }
        }

        /// <summary>
        /// Gets the payment id from TSL
        /// </summary>
        /// <returns>Payment ID</returns>
        private string GetPaymentID()
        {
            var payId = string.Empty;
            try
            {
                // Only token-style references are looked up. A missing transaction gives null
                // through ?., and an exception, such as a null CloverPaymentID, gives an empty id.
                if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.UniqueTransRef) && !_easyIntegrator.TransFields.UniqueTransRef.Contains("-"))
                {
                    TransactionDetails transaction = GetTransactionFromTsl();
                    payId = transaction?.CloverPaymentID.Trim();
                }
            }
            catch (Exception)
            {
                MessageBus.Send(new LogMessage { Text = "Error while getting the payment id, so setting it to empty" });
                payId = string.Empty;
            }
            return payId;
        }

        private Payment RetrievePaymentFromDevice(string externalPaymentId)
        {
            // Cleared first, so an empty id, a failed lookup and a 10-second timeout all return
            // null. The result also stays in the shared _retrievedPayment for the response
            // branches.
            _retrievedPayment = null;

            if (!string.IsNullOrEmpty(externalPaymentId))
            {
                RetrievePaymentRequest request = new RetrievePaymentRequest(externalPaymentId);
                _paymentLookupComplete = false;
                DeviceConnector.RetrievePayment(request);
                SpinWait.SpinUntil(() => _paymentLookupComplete, DEVICE_REPLY_TIMEOUT_IN_MS);
            }

            return _retrievedPayment;
        }

        /// <summary>
        /// Generates the appropriate external id for the clover sdk
        /// </summary>
        /// <returns>string</returns>
        private string GenerateExternalId()
        {
            // Each call replaces the current id, so the timeout lookup targets the most recent
            // request.
            _currentExternalId = ExternalIDUtil.GenerateRandomString(32);
            return _currentExternalId;
        }

        /// <summary>
        /// Confirms a payment after we receive a message from the activity
        /// </summary>
        /// <param name="result">Dialog Result</param>
        /// <param name="request">Confirm payment request</param>
        /// <param name="Challenges">List of challenges</param>
        private void ConfirmPayment(DialogResult result, ConfirmPaymentRequest request, List<Challenge> Challenges)
        {
            // Yes accepts the payment. No rejects it once per challenge and reports each
            // rejection. Any other result sends nothing to the device.
            if (result == DialogResult.Yes)
            {
                DeviceConnector.AcceptPayment(request.Payment);
            }
            else if (result == DialogResult.No)
            {
                foreach (var challenge in Challenges)
                {
                    // Set before each rejection, so SendCloverPaymentResponse skips the device's
                    // reply for this payment. With several challenges it is set again each time,
                    // but only one reply is skipped.
                    _duplicateTransactionResult = true;
                    DeviceConnector.RejectPayment(request.Payment, challenge);
                    ReportResultsToTsl(request, challenge);
                }
            }
        }

        /// <summary>
        /// Gets the selected tip mode
        /// </summary>
        /// <returns>TipMode</returns>
        private TipMode GetTipMode()
        {
            // Every configured mode except ON_TERMINAL maps to TIP_PROVIDED, so only ON_TERMINAL
            // sends ON_SCREEN_BEFORE_PAYMENT.
            switch (SelectedTipMode)
            {
                case CloverTipMode.ADJUST_AFTER_SALE:
                case CloverTipMode.TIP_PROVIDED:
                case CloverTipMode.NO_TIP:
                    return TipMode.TIP_PROVIDED;

                default:
                    return TipMode.ON_SCREEN_BEFORE_PAYMENT;
            }
        }

        /// <summary>
        /// Parses the signature from the clover sdk to the format we want
        /// </summary>
        /// <param name="signature">Signature</param>
        /// <returns>string</returns>
        private string ParseSignature(Signature2 signature)
        {
            // A null signature is logged and gives an empty string without touching the Signature
            // property.
            if (signature == null)
            {
                MessageBus.Send(new LogMessage { Text = "Signature not received." });
                return string.Empty;
            }

            try
            {
                // Writes width, height and stroke count, then for each stroke its point count
                // followed by its x,y pairs. Example: two strokes of 3 and 5 points give the
                // header, then 3 and three pairs, then 5 and five pairs. The bytes are
                // Base64-encoded and prefixed with "CLOVER:".
                using (MemoryStream ms = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(ms))
                    {
                        writer.Write(signature.width);
                        writer.Write(signature.height);
                        writer.Write(signature.strokes.Count);
                        foreach (var stroke in signature.strokes)
                        {
                            writer.Write(stroke.points.Count);
                            foreach (var p in stroke.points)
                            {
                                writer.Write(p.x);
                                writer.Write(p.y);
                            }
                        }
                    }
                    // The result is also stored in the Signature property, and a failure below
                    // resets that property to empty.
                    Signature = "CLOVER:" + Convert.ToBase64String(ms.ToArray());
                }
            }
            catch (Exception)
            {
                Signature = string.Empty;
                MessageBus.Send(new LogMessage { Text = "Error while parsing Signature, so setting it to empty" });
            }

            return Signature;
        }

        private string ParseCardExpirationDate(CardTransaction cardTransaction)
        {
            // Without an "exp" extra, falls back to the vaulted card's expiry date, or null when
            // there is no vaulted card.
            if (!cardTransaction.extra.ContainsKey("exp"))
                return cardTransaction.vaultedCard?.expirationDate;

            var date = cardTransaction.extra["exp"];
            // For a value of the form YYYYMM, characters 4–5 become the month and 2–3 the year,
            // giving MMYY.
            var month = date.Substring(4, 2);
            var year = date.Substring(2, 2);
            return month + year;
        }

        /// <summary>
        /// Sends clover payment response back to EasyIntegrator
        /// based upon the response provided
        /// </summary>
        /// <param name="response"></param>
        private void SendCloverPaymentResponse(string transType, BaseResponse response)
        {
            // A rejected duplicate (see ConfirmPayment) makes the device send one more response
            // for the same payment. This drops exactly that one and clears the flag, so the
            // device's failure does not reach the host (ReportResultsToTsl answers the host for
            // it), and _lastPayment keeps the values from the payment before.
            if (_duplicateTransactionResult)
            {
                _duplicateTransactionResult = false;
                return;
            }

            // A new record with only the type is created even for failures, so after a failed
            // reply Last4 is empty and the next payment is accepted without a duplicate prompt.
            _lastPayment = new CloverResponse { TransType = transType };

            if (response.Success)
            {
                switch (transType)
                {
                    case "CreditAuth":
                    case "CreditSale":
                    case "DebitSale":
                        // A reply that is not a PaymentResponse sends nothing to the host, yet the
                        // in-progress flag is still cleared at the end.
                        if (response is PaymentResponse saleResponse)
                        {
                            _lastPayment.Amount = saleResponse.Payment.amount;
                            _lastPayment.TipAmount = saleResponse.Payment.tipAmount;
                            _lastPayment.CardType = saleResponse.Payment.cardTransaction.cardType;
                            _lastPayment.Last4 = saleResponse.Payment.cardTransaction.last4;
                            _lastPayment.ExternalPaymentId = _currentExternalId;

                            EMVData emvData = EMVData.GetEMVData(saleResponse.Payment.cardTransaction);

                            // A sale becomes DebitSale when the EMV data shows PIN verification
                            // with routing "D" or the account selection is SVG; otherwise it
                            // becomes CreditSale. Only sale types are relabelled, so an auth keeps
                            // its type.
                            if (Trans.IsSale(_easyIntegrator.TransFields.TransType))
                            {
                                _easyIntegrator.TransFields.TransType = (emvData != null && emvData.CVMResult.Equals(CvmResult.PIN.ToString()) && emvData.RoutingIndicator.Equals("D")) || saleResponse.Payment.transactionInfo?.accountSelection == AccountType.SVG ?
                                    "DebitSale" :
                                    "CreditSale";
                            }

                            try
                            {
                                string billingName = saleResponse.Payment.cardTransaction.cardholderName;

                                // A null name and keyed, pinpad manual or offline keyed entries
                                // all send an empty billing name.
                                if (saleResponse.Payment.cardTransaction.cardholderName == null ||
                                     saleResponse.Payment.cardTransaction.entryType == CardEntryType.KEYED ||
                                     saleResponse.Payment.cardTransaction.entryType == CardEntryType.PINPAD_MANUAL_ENTRY || saleResponse.Payment.cardTransaction.entryType == CardEntryType.OFFLINE_KEYED)
                                {
                                    billingName = string.Empty;
                                }

                                // RefNum is the first 10 characters of the external payment id, or
                                // null when there is none.
                                var refNumber = saleResponse.Payment.externalPaymentId?.Substring(0, 10);

                                // ApprovedAmount is the base plus the tip, with a null tip counted
                                // as 0. Example: amount 2000 and tip 300 give "2300". AmountDue is
                                // set only on a partial approval: a requested total of 50.00
                                // (5000, tip included) approved for 3000 (base plus tip) gives
                                // 2000, and a full approval gives
                                // 0. For CreditForce, AuthCode is the voice-authorization number
                                // typed in, not the card's auth code.
                                MessageBus.Send(new CloverPaymentResponse()
                                {
                                    ApprovedAmount =
                                        (saleResponse.Payment.amount + (saleResponse.Payment.tipAmount ?? 0)).ToString(),
                                    TipAmount = saleResponse.Payment.tipAmount.ToString(),
                                    CashbackAmount = saleResponse.Payment.cashbackAmount,
                                    AuthCode = _easyIntegrator.TransFields.TransType == "CreditForce"
                                        ? _easyIntegrator.TransFields.ApprovalNumber
                                        : saleResponse.Payment.cardTransaction.authCode,
                                    AvsResponse = saleResponse.Payment.cardTransaction.avsResult == AVSResult.SUCCESS
                                        ? string.Empty
                                        : saleResponse.Payment.cardTransaction.avsResult.ToString(),
                                    HostCode = saleResponse.Payment.transactionInfo?.reversalStan.ToString(),
                                    HostResponse = saleResponse.Payment.transactionInfo?.reversalReason.ToString(),
                                    Message = "APPROVED",
                                    RefNum = refNumber,
                                    CloverPaymentID = saleResponse.Payment.externalPaymentId ?? "",
                                    RemainingBalance = saleResponse.Payment.cardTransaction.endBalance.ToString(),
                                    RequestedAmount = saleResponse.Payment.cardTransaction.begBalance.ToString(),
                                    ResultCode = saleResponse.Result.ToString(),
                                    ResultTxt = "APPROVED",
                                    Timestamp = saleResponse.Payment.createdTime.ToString(),
                                    BillingName = billingName,
                                    First6DigitsAccountNumber = saleResponse.Payment.cardTransaction.first6,
                                    Last4DigitsAccountNumber = saleResponse.Payment.cardTransaction.last4,
                                    Token = saleResponse.Payment.cardTransaction.token,
                                    IsTokenTransaction = !string.IsNullOrEmpty(_easyIntegrator.TransFields.UniqueTransRef),
                                    TokenSaved = !string.IsNullOrEmpty(saleResponse.Payment.cardTransaction.token),
                                    CardType = saleResponse.Payment.cardTransaction.cardType.ToString(),
                                    EntryMethod = Convert.ToInt32(saleResponse.Payment.cardTransaction.entryType),
                                    MerchantId = saleResponse.Payment.transactionInfo?.merchantIdentifier,
                                    DeviceBatchNumber = saleResponse.Payment.transactionInfo?.batchNumber,
                                    IPAddress = IpAddress,
                                    Signature = SkipSignature ? string.Empty : ParseSignature(saleResponse.Signature),
                                    AmountDue = saleResponse.Payment.amount + (saleResponse.Payment.tipAmount ?? 0) < _easyIntegrator.TransFields.AmountTotal * 100 ? ((_easyIntegrator.TransFields.AmountTotal * 100) - saleResponse.Payment.amount - (saleResponse.Payment.tipAmount ?? 0)) : 0,
                                    AccountExpiryDate = ParseCardExpirationDate(saleResponse.Payment.cardTransaction),
                                    SerialNumber = SerialNumber,
                                    AID = emvData?.ApplicationIdentifier,
                                    Appln = emvData?.ApplicationLabel,
                                    CVM = emvData?.CVMResult,
                                    Authorizer = emvData?.Authorizer,
                                    RoutingIndicator = emvData?.RoutingIndicator
                                });
                            }
                            catch (Exception e)
                            {
                                MessageBus.Send(new LogMessage { Text = e.Message });
                                throw;
                            }
                        }

                        break;

                    case "CreditForce":
                        if (response is CapturePreAuthResponse capturePreAuthResponse)
                        {
                            // Amounts come from the capture reply, and card details from the
                            // payment DoCapture retrieved into _retrievedPayment.
                            _lastPayment.Amount = capturePreAuthResponse.Amount;
                            _lastPayment.TipAmount = capturePreAuthResponse.TipAmount;
                            _lastPayment.CardType = _retrievedPayment.cardTransaction.cardType;
                            _lastPayment.Last4 = _retrievedPayment.cardTransaction.last4;
                            _lastPayment.ExternalPaymentId = _retrievedPayment.externalPaymentId;

                            try
                            {
                                string billingName = _retrievedPayment.cardTransaction.cardholderName;

                                if (_retrievedPayment.cardTransaction.cardholderName == null ||
                                     _retrievedPayment.cardTransaction.entryType == CardEntryType.KEYED ||
                                     _retrievedPayment.cardTransaction.entryType == CardEntryType.PINPAD_MANUAL_ENTRY || _retrievedPayment.cardTransaction.entryType == CardEntryType.OFFLINE_KEYED)
                                {
                                    billingName = string.Empty;
                                }

                                var refNumber = _retrievedPayment.externalPaymentId?.Substring(0, 10);

                                MessageBus.Send(new CloverPaymentResponse()
                                {
                                    // The base plus the tip, as for a sale (DoCapture sends them apart).
                                    ApprovedAmount = (capturePreAuthResponse.Amount + (capturePreAuthResponse.TipAmount ?? 0)).ToString(),
                                    TipAmount = capturePreAuthResponse.TipAmount.ToString(),
                                    CashbackAmount = _retrievedPayment.cashbackAmount,
                                    AuthCode = _retrievedPayment.cardTransaction.authCode,
                                    AvsResponse = _retrievedPayment.cardTransaction.avsResult.ToString(),
                                    Message = "APPROVED",
                                    RefNum = refNumber,
                                    CloverPaymentID = _retrievedPayment.externalPaymentId,
                                    RemainingBalance = _retrievedPayment.cardTransaction.endBalance.ToString(),
                                    RequestedAmount = _retrievedPayment.cardTransaction.begBalance.ToString(),
                                    ResultCode = capturePreAuthResponse.Result.ToString(),
                                    ResultTxt = "APPROVED",
                                    Timestamp = _retrievedPayment.createdTime.ToString(),
                                    BillingName = billingName,
                                    First6DigitsAccountNumber = _retrievedPayment.cardTransaction.first6,
                                    Last4DigitsAccountNumber = _retrievedPayment.cardTransaction.last4,
                                    IsTokenTransaction = true,
                                    CardType = _retrievedPayment.cardTransaction.cardType.ToString(),
                                    EntryMethod = Convert.ToInt32(_retrievedPayment.cardTransaction.entryType),
                                    IPAddress = IpAddress,
                                    SerialNumber = SerialNumber
                                });
                            }
                            catch (Exception e)
                            {
                                MessageBus.Send(new LogMessage { Text = e.Message });
                                throw;
                            }
                        }

                        break;

                    case "CreditReturn":
                        if (response is RefundPaymentResponse returnResponse)
                        {
                            try
                            {
                                // A payment refund reply carries no card details. _lastPayment
                                // keeps only amount, zero tip and id, its Last4 stays empty, and
                                // the next payment is accepted without a duplicate prompt.
                                _lastPayment.Amount = returnResponse.Refund.amount.Value;
                                _lastPayment.TipAmount = 0;
                                _lastPayment.ExternalPaymentId = _currentExternalId;
                                var refNumber = returnResponse.Refund.id?.Substring(0, 10);

                                MessageBus.Send(new CloverPaymentResponse()
                                {
                                    ResultTxt = "APPROVED",
                                    Message = "APPROVED",
                                    ResultCode = returnResponse.Result.ToString(),
                                    ApprovedAmount = returnResponse.Refund.amount.ToString(),
                                    RefNum = refNumber,
                                    CloverPaymentID = returnResponse.Refund.id,
                                    Timestamp = returnResponse.Refund.createdTime.ToString(),
                                    IsTokenTransaction = !string.IsNullOrEmpty(_easyIntegrator.TransFields.UniqueTransRef),
                                    SerialNumber = SerialNumber
                                });
                            }
                            catch (Exception e)
                            {
                                MessageBus.Send(new LogMessage { Text = e.Message });
                                throw;
                            }
                        }
                        else if (response is ManualRefundResponse manualRefund)
                        {
                            try
                            {
                                // For a manual refund, the card details come from the credit, so a
                                // following payment on the same card and amount can still trigger
                                // a duplicate prompt.
                                _lastPayment.Amount = manualRefund.Credit.amount;
                                _lastPayment.TipAmount = 0;
                                _lastPayment.CardType = manualRefund.Credit.cardTransaction.cardType;
                                _lastPayment.Last4 = manualRefund.Credit.cardTransaction.last4;
                                _lastPayment.ExternalPaymentId = _currentExternalId;

                                EMVData emvData = EMVData.GetEMVData(manualRefund.Credit.cardTransaction);

                                string billingName = manualRefund.Credit.cardTransaction.cardholderName;

                                if (manualRefund.Credit.cardTransaction.cardholderName == null ||
                                     manualRefund.Credit.cardTransaction.entryType == CardEntryType.KEYED ||
                                     manualRefund.Credit.cardTransaction.entryType == CardEntryType.PINPAD_MANUAL_ENTRY || manualRefund.Credit.cardTransaction.entryType == CardEntryType.OFFLINE_KEYED)
                                {
                                    billingName = string.Empty;
                                }

                                var refNumber = manualRefund.Credit.id?.Substring(0, 10);

                                // Message gets "-CLOVER" appended only when the device sent one,
                                // and the expiry is rebuilt as MMYY from the card extras.
                                MessageBus.Send(new CloverPaymentResponse()
                                {
                                    ResultTxt = "APPROVED",
                                    Message = manualRefund.Message + (!string.IsNullOrEmpty(manualRefund.Message) ? "-CLOVER" : string.Empty),
                                    ResultCode = manualRefund.Result.ToString(),
                                    ApprovedAmount = manualRefund.Credit.amount.ToString(),
                                    AuthCode = manualRefund.Credit.cardTransaction.authCode,
                                    First6DigitsAccountNumber = manualRefund.Credit.cardTransaction.first6,
                                    Last4DigitsAccountNumber = manualRefund.Credit.cardTransaction.last4,
                                    AvsResponse = manualRefund.Credit.cardTransaction.avsResult.ToString(),
                                    EntryMethod = Convert.ToInt32(manualRefund.Credit.cardTransaction.entryType),
                                    CardType = manualRefund.Credit.cardTransaction.cardType.ToString(),
                                    RefNum = refNumber,
                                    CloverPaymentID = manualRefund.Credit.id,
                                    Timestamp = manualRefund.Credit.createdTime.ToString(),
                                    BillingName = billingName,
                                    AccountExpiryDate = ParseCardExpirationDate(manualRefund.Credit.cardTransaction),
                                    Token = manualRefund.Credit.cardTransaction.token ?? string.Empty,
                                    IsTokenTransaction = !string.IsNullOrEmpty(_easyIntegrator.TransFields.UniqueTransRef),
                                    SerialNumber = SerialNumber,
                                    AID = emvData?.ApplicationIdentifier,
                                    Appln = emvData?.ApplicationLabel,
                                    CVM = emvData?.CVMResult,
                                    Authorizer = emvData?.Authorizer,
                                    RoutingIndicator = emvData?.RoutingIndicator
                                });
                            }
                            catch (Exception e)
                            {
                                MessageBus.Send(new LogMessage { Text = e.Message });
                                throw;
                            }
                        }

                        break;

                    case "Void":
                        if (response is VoidPaymentResponse voidResponse)
                        {
                            try
                            {
                                // Amount and card come from the void reply, but the billing name
                                // below is read from _retrievedPayment, the payment DoVoid looked
                                // up.
                                _lastPayment.Amount = voidResponse.Payment.amount;
                                _lastPayment.TipAmount = voidResponse.Payment.tipAmount;
                                _lastPayment.CardType = voidResponse.Payment.cardTransaction.cardType;
                                _lastPayment.Last4 = voidResponse.Payment.cardTransaction.last4;
                                _lastPayment.ExternalPaymentId = _currentExternalId;

                                EMVData emvData = EMVData.GetEMVData(voidResponse.Payment.cardTransaction);

                                string billingName = _retrievedPayment.cardTransaction.cardholderName;

                                if (_retrievedPayment.cardTransaction.cardholderName == null ||
                                     _retrievedPayment.cardTransaction.entryType == CardEntryType.KEYED ||
                                     _retrievedPayment.cardTransaction.entryType == CardEntryType.PINPAD_MANUAL_ENTRY || _retrievedPayment.cardTransaction.entryType == CardEntryType.OFFLINE_KEYED)
                                {
                                    billingName = string.Empty;
                                }

                                var refNumber = voidResponse.Payment.externalPaymentId?.Substring(0, 10);

                                MessageBus.Send(new CloverPaymentResponse()
                                {
                                    ApprovedAmount = "0",
                                    Message = voidResponse.Result == ResponseCode.SUCCESS ? "APPROVED" : voidResponse.Message,
                                    RefNum = refNumber,
                                    CloverPaymentID = voidResponse.Payment.externalPaymentId,
                                    ResultCode = voidResponse.Result.ToString(),
                                    ResultTxt = "APPROVED",
                                    Timestamp = DateTime.Now.ToString(CultureInfo.InvariantCulture),
                                    BillingName = billingName,
                                    First6DigitsAccountNumber = voidResponse.Payment.cardTransaction.first6,
                                    Last4DigitsAccountNumber = voidResponse.Payment.cardTransaction.last4,
                                    IsTokenTransaction = true,
                                    AccountExpiryDate = ParseCardExpirationDate(voidResponse.Payment.cardTransaction),
                                    CardType = voidResponse.Payment.cardTransaction.cardType.ToString(),
                                    IPAddress = IpAddress,
                                    SerialNumber = SerialNumber,
                                    Token = voidResponse.Payment.cardTransaction.token ?? string.Empty,
                                    AID = emvData?.ApplicationIdentifier,
                                    Appln = emvData?.ApplicationLabel,
                                    CVM = emvData?.CVMResult,
                                    Authorizer = emvData?.Authorizer,
                                    RoutingIndicator = emvData?.RoutingIndicator
                                });
                            }
                            catch (Exception e)
                            {
                                MessageBus.Send(new LogMessage { Text = e.Message });
                                throw;
                            }
                        }

                        break;

                    case "CreditSaveCard":
                        if (response is VaultCardResponse cardResponse)
                        {
                            // The card type comes from the first six digits, first through the
                            // local parser and then through the payment service lookup. It stays
                            // empty if neither gives one or the digits are missing.
                            var cardType = string.Empty;

                            if (!string.IsNullOrEmpty(cardResponse.Card.first6))
                            {
                                string parsedCardType = null;
                                parsedCardType = CardTypeParser.GetCardType(cardResponse.Card.first6);
                                if (string.IsNullOrEmpty(parsedCardType))
                                {
                                    var service = Container.GetInstance<IPaymentServiceLayer>();
                                    CardTypeInfo cardTypeInfo = service.GetCardTypeInfo(cardResponse.Card.first6);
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

                            try
                            {
                                var billingName = cardResponse.Card.cardholderName;

                                if (billingName == null || billingName.ToLower().Equals(CNP_BILLING_NAME.ToLower())) billingName = string.Empty;

                                // RefNum and CloverPaymentID both come from the id DoSaveCard
                                // generated, cut to 10 characters for RefNum.
                                var refNumber = _currentExternalId?.Substring(0, 10);

                                MessageBus.Send(new CloverPaymentResponse()
                                {
                                    Message = "APPROVED",
                                    ResultCode = cardResponse.Result.ToString(),
                                    ResultTxt = "APPROVED",
                                    BillingName = billingName,
                                    First6DigitsAccountNumber = cardResponse.Card.first6,
                                    Last4DigitsAccountNumber = cardResponse.Card.last4,
                                    Token = cardResponse.Card.token,
                                    IsTokenTransaction = !string.IsNullOrEmpty(cardResponse.Card.token),
                                    TokenSaved = !string.IsNullOrEmpty(cardResponse.Card.token),
                                    IPAddress = IpAddress,
                                    AccountExpiryDate = cardResponse.Card.expirationDate,
                                    CloverPaymentID = _currentExternalId,
                                    RefNum = refNumber,
                                    CardType = cardType,
                                    SerialNumber = SerialNumber
                                });
                            }
                            catch (Exception e)
                            {
                                MessageBus.Send(new LogMessage { Text = e.Message });
                                throw;
                            }
                        }

                        break;

                    // DebitReturn sends nothing to the host.
                    case "DebitReturn":
                        break;

                    case "CreditAddTip":
                        if (response is TipAdjustAuthResponse tipAdjustAuthResponse)
                        {
                            try
                            {
                                // The new total is the original amount plus the adjusted tip; a
                                // null part makes the sum null, which ?? turns into 0. Example:
                                // 2000 + 350 = 2350.
                                _lastPayment.Amount = (_retrievedPayment.amount + tipAdjustAuthResponse.TipAmount) ?? 0;
                                _lastPayment.TipAmount = tipAdjustAuthResponse.TipAmount;
                                _lastPayment.CardType = _retrievedPayment.cardTransaction.cardType;
                                _lastPayment.Last4 = _retrievedPayment.cardTransaction.last4;
                                _lastPayment.ExternalPaymentId = _retrievedPayment.externalPaymentId;

                                EMVData emvData = EMVData.GetEMVData(_retrievedPayment.cardTransaction);

                                string billingName = _retrievedPayment.cardTransaction.cardholderName;

                                if (_retrievedPayment.cardTransaction.cardholderName == null ||
                                     _retrievedPayment.cardTransaction.entryType == CardEntryType.KEYED ||
                                     _retrievedPayment.cardTransaction.entryType == CardEntryType.PINPAD_MANUAL_ENTRY || _retrievedPayment.cardTransaction.entryType == CardEntryType.OFFLINE_KEYED)
                                {
                                    billingName = string.Empty;
                                }

                                var refNumber = _retrievedPayment.externalPaymentId?.Substring(0, 10);

                                // RemainingBalance reads as (endBalance + the original tipAmount),
                                // falling back to the negated new tip when either part is null,
                                // and then to 0.
                                MessageBus.Send(new CloverPaymentResponse()
                                {
                                    ApprovedAmount = ((_retrievedPayment.amount + tipAdjustAuthResponse.TipAmount) ?? 0).ToString(),
                                    TipAmount = tipAdjustAuthResponse.TipAmount.ToString(),
                                    AuthCode = _easyIntegrator.TransFields.TransType == "CreditForce"
                                        ? _easyIntegrator.TransFields.ApprovalNumber
                                        : _retrievedPayment.cardTransaction.authCode,
                                    AvsResponse = _retrievedPayment.cardTransaction.avsResult == AVSResult.SUCCESS
                                        ? string.Empty
                                        : _retrievedPayment.cardTransaction.avsResult.ToString(),
                                    HostCode = _retrievedPayment.transactionInfo?.reversalStan.ToString(),
                                    HostResponse = _retrievedPayment.transactionInfo?.reversalReason.ToString(),
                                    Message = "APPROVED",
                                    RefNum = refNumber,
                                    CloverPaymentID = _retrievedPayment.externalPaymentId ?? "",
                                    RemainingBalance = (_retrievedPayment.cardTransaction.endBalance + _retrievedPayment.tipAmount ?? (0 - tipAdjustAuthResponse.TipAmount) ?? 0).ToString(),
                                    RequestedAmount = _retrievedPayment.cardTransaction.begBalance.ToString(),
                                    ResultCode = tipAdjustAuthResponse.Result.ToString(),
                                    ResultTxt = "APPROVED",
                                    Timestamp = _retrievedPayment.createdTime.ToString(),
                                    BillingName = billingName,
                                    First6DigitsAccountNumber = _retrievedPayment.cardTransaction.first6,
                                    Last4DigitsAccountNumber = _retrievedPayment.cardTransaction.last4,
                                    Token = _retrievedPayment.cardTransaction.token,
                                    IsTokenTransaction = true,
                                    TokenSaved = !string.IsNullOrEmpty(_retrievedPayment.cardTransaction.token),
                                    CardType = _retrievedPayment.cardTransaction.cardType.ToString(),
                                    EntryMethod = Convert.ToInt32(_retrievedPayment.cardTransaction.entryType),
                                    MerchantId = _retrievedPayment.transactionInfo?.merchantIdentifier,
                                    DeviceBatchNumber = _retrievedPayment.transactionInfo?.batchNumber,
                                    IPAddress = IpAddress,
                                    AccountExpiryDate = ParseCardExpirationDate(_retrievedPayment.cardTransaction),
                                    SerialNumber = SerialNumber,
                                    AID = emvData?.ApplicationIdentifier,
                                    Appln = emvData?.ApplicationLabel,
                                    CVM = emvData?.CVMResult,
                                    Authorizer = emvData?.Authorizer,
                                    RoutingIndicator = emvData?.RoutingIndicator
                                });
                            }
                            catch (Exception e)
                            {
                                MessageBus.Send(new LogMessage { Text = e.Message });
                                throw;
                            }
                        }

                        break;
                }
            }
            else
            {
                Thread.Sleep(500); // Wait for device side error first (timeout, etc);
                // If an outage event from OnDeviceActivityEnd arrived during the pause, this
                // failure is not reported. The stored event is cleared either way.
                lock (_cloverOfflineErrorLock)
                {
                    if (_previousDeviceError == null)
                    {
                        // Message comes from the device's message and ResultTxt from its reason,
                        // each "FAILED" when null.
                        CloverPaymentResponse resp = new CloverPaymentResponse()
                        {
                            ResultCode = response.Result.ToString(),
                            Message = response.Message ?? "FAILED",
                            ResultTxt = response.Reason ?? "FAILED",
                            IPAddress = IpAddress,
                            Timestamp = DateTime.Now.ToString(),
                            EntryMethod = -1,
                            SerialNumber = SerialNumber
                        };
                        MessageBus.Send(resp);
                    }
                    _previousDeviceError = null;
                }
            }

            // Every path that is not skipped at the top ends here: software cancel is re-enabled,
            // the external id cleared and the in-progress wait released. An exception rethrown in
            // a branch skips these lines.
            _easyIntegrator.AllowSoftwareCancel = true;
            SkipSignature = false;
            
            // After clearing, a later timeout lookup finds no id and reports the timeout failure.
            _currentExternalId = string.Empty;
            lock (_cloverTransactionLock)
            {
                IsTransactionInProgress = false;
            }
        }

        /// <summary>
        /// Saved the signature that we recevied from the MessageFromActivity function, into the proper pan
        /// so it appears on the screen
        /// </summary>
        /// <param name="signatureResponse">Signature response</param>
        private void SaveSignatureFromMessageFromActivity(SignatureResponse signatureResponse)
        {
            // An empty PNG counts as a failed capture: the user is alerted and the transaction
            // cancelled.
            if (String.IsNullOrWhiteSpace(signatureResponse.signaturePNG))
            {
                MessageBus.Send(new ShowAlertMessage
                {
                    Message = "No signature returned from the signature capture app." + Environment.NewLine +
                              "Please try again. If the problem persists, contact Technical Support."
                });
                MessageBus.Send(new CancelTransaction());
            }
            else
            {
                // The PNG text is tagged "CLOVERPNG:", unlike the "CLOVER:" stroke format from
                // ParseSignature, and line breaks are removed before it is stored and sent.
                var tempSignature = "CLOVERPNG:" + signatureResponse.signaturePNG;
                tempSignature = tempSignature.Replace("\n", "");
                tempSignature = tempSignature.Replace("\r", "");
                _easyIntegrator.ResultsFields.Signature = tempSignature;
                MessageBus.Send(new SignatureCaptured
                {
                    Signature = tempSignature,
                });
            }
        }

        #endregion Private Methods
    }
}
