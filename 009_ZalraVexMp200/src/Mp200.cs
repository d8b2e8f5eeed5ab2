/*
 * Runs card payments for one pinpad device along two paths. Transactions that need the card
 * presented go through a PaymentEngine middleware client, which loads the terminal by device key
 * and reports back through callbacks. Keyed card data, forces, voids, returns and tip adjustments
 * are sent directly through a shared USAePayAPI gateway object. Settings come from the MP200
 * element of the integrator's parameter document during construction, and DoTransaction then makes
 * sure the terminal is loaded before dispatching on the transaction type. Results, including
 * failures, are published as Mp200PaymentResponse messages on the MessageBus rather than returned,
 * and _gotResult tracks whether one is still pending.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using ZalraVex.Interface;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;
using PaymentEngine;
using USAePayAPI;

namespace ZalraVex.Mp200
{
    /// <summary>
    /// Most of the IEmv and IDevice surface is implemented as no-ops further down. The working
    /// members are the constructor, LoadSettings, DoTransaction, CancelCurrentTransaction,
    /// CloseBatch, WaitingForResult, IsActive and GetUserControl.
    /// </summary>
    public class Mp200 : IEmv, IDevice, IDisposable
    {
        /// <summary>
        /// Settings attribute name read by LoadSettings. Unlike the other keys it is a public
        /// static field rather than a private const, so it is assignable from outside the class.
        /// </summary>
        public static string TRANSACTION_TIMEOUT = "TransactionTimeout";

        /// <summary>
        /// One gateway object serves every direct call, so properties set for one transaction stay
        /// on it for the next. Its Batch value is also copied into responses from paths that never
        /// call it, such as terminal completions and cancellations.
        /// </summary>
        private USAePayAPI.USAePay _usaepay = new USAePayAPI.USAePay();
        private IEasyIntegrator _easyIntegrator;

        /// <summary>
        /// Stays null when the constructor throws MiddlewareException; LoadDevice checks for that
        /// before using it.
        /// </summary>
        private PaymentEngine.Middleware _client;
        
        private const string TERMINAL_NAME = "TerminalName";

        private const string DEVICE_KEY = "DeviceKey";
        private const string EMV = "Emv";
        private const string DEBIT_MSR = "DebitMsr";
        private const string CONTACTLESS = "Contactless";
        private const string TIP_ADJUST_AFTER_AUTH = "TipAdjustAfterAuth";
        private const string STANDALONE = "Standalone";
        private const string SHARE_DEVICE = "ShareDevice";
        private const string ALLOW_MANUAL_ENTRY = "AllowManualEntry";
        private const string DEVICE_KEY_NOT_FOUND = "21121";
        
        /// <summary>
        /// One of these two hosts is chosen by CommunicationFields.InTestMode when the middleware
        /// client is built.
        /// </summary>
        private const string SANDBOX_HOST = "sandbox.usaepay.com";
        private const string PRODUCTION_HOST = "www.usaepay.com";
        
        /// <summary>
        /// Compared against the ResultCode of the gateway or the terminal result with Equals. Only
        /// "A" sets ResultStatus true, and "E" makes several responses take the error text instead
        /// of the result text.
        /// </summary>
        private static class USAePayResultCodes
        {
            public const string Approved = "A";
            public const string Declined = "D";
            public const string Error = "E";
        }

        /// <summary>
        /// Sale and Auth are passed as the Command of a terminal request and also choose between
        /// Sale() and AuthOnly() on the gateway path. Adjust is assigned to the gateway's Command
        /// before Process().
        /// </summary>
        private static class USAePayTransactionTypes
        {
            public const string Sale = "cc:sale";
            public const string Refund = "cc:refund";
            public const string Auth = "cc:authonly";
            public const string Void = "cc:void";
            public const string Adjust = "cc:adjust";
        }

        /// <summary>
        /// The MP200 settings element found by LoadSettings; DeviceLoadedByKey writes the terminal
        /// name back onto it.
        /// </summary>
        private System.Xml.XmlElement _elem;
        private bool _SkipSignature;
        private Timer _deviceLoadTimer;
        private Thread _transThread = null;
        private Device _terminal;
        private string _sn;
        private readonly ITslClass _tslClass;
        /// <summary>
        /// Created anew by each LoadDevice call and set by both load callbacks. It is still null
        /// while the load started in InitialSetUp is pending, which is why the callbacks use ?.Set.
        /// </summary>
        private AutoResetEvent _deviceLoadComplete;
        /// <summary>
        /// Handle of the terminal transaction in progress; CancelCurrentTransaction acts on it, and
        /// TransactionCompleted clears it.
        /// </summary>
        private PaymentRequest _currentRequest;
        /// <summary>
        /// Decides whether the cancel callbacks publish a response. A software cancel sets it true,
        /// while an abort or a timeout sets it false, so those stay silent or report on their own.
        /// </summary>
        private bool _sendCancelResponse;
        private Timer _transactionTimeoutTimer;
        /// <summary>
        /// Starts true so WaitingForResult reports nothing pending before the first transaction.
        /// StartTransaction sets it false, and it returns to true when a gateway call returns, the
        /// terminal completes, or a cancel is confirmed.
        /// </summary>
        private bool _gotResult = true;
        public bool DisplaySignature { get; set; } = false;
        public string EntryMethod { get; }
        public string DeviceName => Resource.DeviceName;
        public string ApplicationId { get; set; } = String.Empty;
        public string ParameterId { get; set; } = string.Empty;
        public SignatureState SignatureState { get; set; } = SignatureState.NoSig;
        public bool RequestSignatureCapture { get; set; } = false;
        public bool IsActivated { get; set; } = false;
        public SwipeFields SwipeFields { get; set; }
        public bool StopLooping { get; set; } = false;
        public bool GetToken { get; set; } = false;
        public bool DefaultToToken { get; set; } = false;
        public bool AllowManualEntry { get; set; } = true;
        public bool UseTransArmor { get; }
        public bool BlockingTransaction { get; set; } = false;
        public bool DefaultToManual { get; set; } = false;
        public string UniqueTransId { get; set; }

        
        private string TerminalName { get; set; }

        private string DeviceKey { get; set; }
        private int TransactionTimeout { get; set; }
        private bool EmvEnabled { get; set; }
        private bool DebitMsrEnabled { get; set; }
        private bool ContactlessEnabled { get; set; }
        private bool TipAdjustAfterAuthEnabled { get; set; }
        private bool StandaloneEnabled { get; set; }
        private bool ShareDeviceEnabled { get; set; }

        public bool SkipSignature
        {
            get => false; 
            set => _SkipSignature = value;
        }

        /// <summary>
        /// Setting a non-null device also caches its serial number in _sn; setting null leaves the
        /// previous serial cached.
        /// </summary>
        private Device Terminal
        {
            get => _terminal;
            set
            {
                _terminal = value;
                if (_terminal != null) _sn = _terminal.Details.Serial;
            }
        }

        /// <summary>
        /// Resolves ITslClass from the IOC container, registers two MessageBus handlers with this
        /// instance as receiver, then runs InitialSetUp. That may start a device load that finishes
        /// after construction returns.
        /// </summary>
        public Mp200(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            _tslClass = IOC.Kernel.Container.GetInstance<ITslClass>();

            // Sets the flag before cancelling so that TransactionCanceled or CancellationError
            // publishes the outcome to the waiting caller.
            MessageBus.Receive<SoftwareCancel>(this, __ =>
            {
                _sendCancelResponse = true;
                CancelCurrentTransaction();
                MessageBus.Send(new UpdateProgressLabel {Text = "Cancelling..."});
            });
            // Cancels without a published cancel response and clears the progress label.
            MessageBus.Receive<AbortCurrent>(this, __ =>
            {
                _sendCancelResponse = false;
                CancelCurrentTransaction();
                MessageBus.Send(new UpdateProgressLabel {Text = string.Empty});
            });
            InitialSetUp();
        }

        /// <summary>
        /// Walks Devices, then Pinpads, then MP200 in the parameter document. The element lookups
        /// sit outside the try, so a failure there propagates to the caller. A failure while
        /// reading fields is only logged: fields read before it keep their new values, and later
        /// ones keep whatever they held before.
        /// </summary>
        public void LoadSettings()
        {
            // Load-in the element
            var devices = StaticMethods.GetElement(_easyIntegrator.DocParams.DocumentElement, "Devices");
            var pinnpads = StaticMethods.GetElement(devices, "Pinpads");
            _elem = StaticMethods.GetElement(pinnpads, "MP200");

            try
            {
                // Compared with the name the middleware reports once the device loads.
                TerminalName = StaticMethods.GetField(_elem, TERMINAL_NAME);
                DeviceKey = StaticMethods.GetField(_elem, DEVICE_KEY);
                // Defaults to 0 when the field is absent. The waits below multiply it by 1000 to
                // get milliseconds, so 30 becomes 30000 ms; 0 sets no limit of their own.
                TransactionTimeout = StaticMethods.GetIntField(_elem, TRANSACTION_TIMEOUT, 0);
                EmvEnabled = StaticMethods.GetBoolField(_elem, EMV);
                DebitMsrEnabled = StaticMethods.GetBoolField(_elem, DEBIT_MSR);
                ContactlessEnabled = StaticMethods.GetBoolField(_elem, CONTACTLESS);
                TipAdjustAfterAuthEnabled = StaticMethods.GetBoolField(_elem, TIP_ADJUST_AFTER_AUTH);
                StandaloneEnabled = StaticMethods.GetBoolField(_elem, STANDALONE);
                ShareDeviceEnabled = StaticMethods.GetBoolField(_elem, SHARE_DEVICE);
                // Unlike the other flags, this one defaults to true when the attribute is absent.
                AllowManualEntry = StaticMethods.GetBoolField(_elem, ALLOW_MANUAL_ENTRY, true);
            }
            catch (Exception ex)
            {
                _easyIntegrator.Log.log("Exception in Mp200.LoadNewSettings() : " + ex.Message, Verbosity.Normal);
            }
        }

        /// <summary>
        /// Reads settings first, so DeviceKey, TransactionTimeout and the host choice are known
        /// before the middleware client and the gateway are configured. Both receive the user name
        /// and password passed through HardwareLibrary.Hatzfana.iHatzfen. A MiddlewareException is
        /// logged and leaves _client null, but gateway setup still runs. Any other exception leaves
        /// the constructor.
        /// </summary>
        private void InitialSetUp()
        {
            LoadSettings();
            try
            {
                _client = new PaymentEngine.Middleware(HardwareLibrary.Hatzfana.iHatzfen(_easyIntegrator.CommunicationFields.UserName),
                    HardwareLibrary.Hatzfana.iHatzfen(_easyIntegrator.CommunicationFields.UserPassword),
                    _easyIntegrator.CommunicationFields.InTestMode ? SANDBOX_HOST : PRODUCTION_HOST);

                // Starts loading the terminal without waiting. If the callback has not arrived by
                // the first DoTransaction, that call finds IsActivated false and starts a second,
                // blocking load.
                if(!string.IsNullOrEmpty(DeviceKey)) _client.LoadDeviceByKey(DeviceKey, DeviceLoadedByKey, LoadDeviceByKeyException);
            }
            catch (MiddlewareException ex)
            {
                _easyIntegrator.Log.log("Error instantiating middleware: " + ex, Verbosity.Normal);
            }
            
            _usaepay.SourceKey = HardwareLibrary.Hatzfana.iHatzfen(_easyIntegrator.CommunicationFields.UserName);
            _usaepay.Pin = HardwareLibrary.Hatzfana.iHatzfen(_easyIntegrator.CommunicationFields.UserPassword);
            // The gateway timeout is in seconds, the same unit as the setting; this value is
            // reapplied before most gateway calls.
            _usaepay.Timeout = TransactionTimeout;
        }

        /// <summary>
        /// Blocks the caller until one of the two load callbacks signals or the wait expires. It
        /// returns true only when a callback signalled and left a terminal in place.
        /// </summary>
        private bool LoadDevice()
        {
            // Without a middleware client (its construction failed) there is nothing to load.
            if (_client == null) return false;
            // Starts unsignalled, so the wait below is released only by a callback arriving after
            // this point.
            _deviceLoadComplete = new AutoResetEvent(false);
            _client.LoadDeviceByKey(DeviceKey, DeviceLoadedByKey, LoadDeviceByKeyException);
            var didReturn = _deviceLoadComplete.WaitOne(TransactionTimeout > 0 ? TransactionTimeout * 1000 : Timeout.Infinite);// check to see if timeout expired

            // didReturn is false when the wait timed out, and Terminal is null after the error
            // callback. Either case reports the load as failed.
            return Terminal != null && didReturn;
        }
        
        /// <summary>
        /// Success callback from the middleware. A null terminal returns before the event is set,
        /// so a waiting LoadDevice keeps waiting until its timeout expires.
        /// </summary>
        private void DeviceLoadedByKey(Device terminal)
        {
            Terminal = terminal;
            if(Terminal == null)
                return;

            // When the name reported by the middleware differs from the configured one, it is
            // written to the TerminalName attribute of the in-memory MP200 element.
            if(!TerminalName.Equals(Terminal.Name))
                _elem.SetAttribute(TERMINAL_NAME, Terminal.Name);

            // Only a positive setting overrides the terminal's own timeout; 0 leaves the device
            // value unchanged.
            if (TransactionTimeout > 0)
                Terminal.Settings.Timeout = TransactionTimeout;
            
            IsActivated = true;
            _deviceLoadComplete?.Set();
        }

        /// <summary>
        /// Error callback: clears the terminal and activation, and signals right away so LoadDevice
        /// returns false without sitting out the full wait.
        /// </summary>
        private void LoadDeviceByKeyException(MiddlewareException ex)
        {
            Terminal = null;
            IsActivated = false;
            _deviceLoadComplete?.Set();
            _easyIntegrator.Log.log("Middleware client error: " + ex.Message, Verbosity.Normal);
        }

        /// <summary>
        /// Every transaction type passes through this activation check, including gateway-only ones
        /// such as Void or a keyed sale. If the terminal cannot be loaded, a communication-error
        /// response with AuthAmount "0" is published and nothing is sent. Otherwise the work runs
        /// on the calling thread when BlockingTransaction is set, and on a new background thread
        /// otherwise.
        /// </summary>
        public void DoTransaction()
        {
            if (!IsActivated || Terminal == null)
                IsActivated = LoadDevice();

            MessageBus.Send(new UpdateProgressLabel {Text = IsActivated ? DeviceName + " Active" : DeviceName + " Unavailable"});
            
            if (!IsActivated)
            {
                MessageBus.Send(new Mp200PaymentResponse{ AuthAmount = "0", ResultStatus = false, ResultText = "Communication error."});
                return;
            }

            if (BlockingTransaction)
            {
                StartTransaction();
                return;
            }

            // A background thread does not keep the process alive. _transThread is replaced on
            // each call and never joined.
            _transThread = new Thread(StartTransaction) { IsBackground = true };
            _transThread.Start();
        }

        /// <summary>
        /// Marks a result as pending, then routes on the integrator's TransType string. Gateway
        /// paths finish synchronously here, while the terminal path returns as soon as the request
        /// is started.
        /// </summary>
        private void StartTransaction()
        {
            _gotResult = false;
            switch (_easyIntegrator.TransFields.TransType)
            {
                case "CreditSale":
                case "DebitSale":
                    SendTransactionRequest(USAePayTransactionTypes.Sale);
                    break;
                case "CreditReturn":
                case "DebitReturn":
                    // Returns take one of two paths. With no AccountData, the money goes back
                    // against the original transaction found by reference. With keyed card data,
                    // it is sent as a standalone credit to that card.
                    if (string.IsNullOrEmpty(_easyIntegrator.TransFields.AccountData)) RefundTransaction(); else SendCreditReturn();
                    break;
                case "CreditAuth":
                    SendTransactionRequest(USAePayTransactionTypes.Auth);
                    break;
                case "CreditForce":
                    // A force with no matching original transaction falls back to a keyed
                    // post-auth using the card fields (see SendCreditForce).
                    SendCreditForce();
                    break;
                case "Void":
                    VoidTransaction();
                    break;
                case "CreditAddTip":
                    AdjustTransaction();
                    break;
                default:
                    _easyIntegrator.Log.log("Invalid transaction type attempted on MP200 device", Verbosity.Normal);
                    MessageBus.Send(new Mp200PaymentResponse
                    {
                        AuthAmount = "0",
                        ResultStatus = false,
                        ResultText = "Invalid transaction type."
                    });
                    break;
            }
        }

        /// <summary>
        /// Keyed account data bypasses the terminal and goes straight to the gateway. An empty
        /// AccountData means the card is presented on the terminal.
        /// </summary>
        private void SendTransactionRequest(string transactionCommand)
        {
            if (!string.IsNullOrEmpty(_easyIntegrator.TransFields.AccountData))
            {
                SendTransactionToUSAePay(transactionCommand);
                return;
            }
            SendTransactionToDevice(transactionCommand);
        }

        /// <summary>
        /// Enables software cancel, builds the middleware request from the integrator's transaction
        /// and customer fields, and starts it on the loaded terminal. The method returns right
        /// away. The result arrives later through TransactionCompleted, and progress text arrives
        /// through TransactionStatusUpdated.
        /// </summary>
        private void SendTransactionToDevice(string transactionCommand)
        {
            _easyIntegrator.AllowSoftwareCancel = true;
        
            var request = new PaymentEngine.TransactionRequest
            {
                DeviceKey = DeviceKey,
                Command = transactionCommand,
                Amount = _easyIntegrator.TransFields.AmountTotal.ToString(),
                Invoice = _easyIntegrator.TransFields.TransactionReference,
                Clerk = _easyIntegrator.TransFields.Cashier,
                BillingAddress = new Address
                {
                    FirstName = _easyIntegrator.TransFields.BillingName,
                    Street = _easyIntegrator.TransFields.BillingStreetAddress,
                    PostalCode = _easyIntegrator.TransFields.BillingZip,
                },
                CustomerID = _easyIntegrator.Customer.CustomerRef,
                PromptSignature = RequestSignatureCapture
            };
            // A period of 0 makes the timer fire at most once. It is started before the request,
            // so the limit covers the whole wait for the customer.
            _transactionTimeoutTimer = new Timer(TransactionTimedOut, null, TransactionTimeout > 0 ? TransactionTimeout * 1000 : Timeout.Infinite, 0);
            // Terminal is non-null here because DoTransaction returns early when activation fails.
            // The handle is kept so a cancel or timeout can reach this request.
            _currentRequest = Terminal.StartTransaction(request, TransactionCompleted, TransactionStatusUpdated);
            MessageBus.Send(new UpdateProgressLabel {Text = "Processing on Terminal: Waiting for Customer", IsWaitingMessage = true});
        }

        /// <summary>
        /// Runs on a timer thread. Clearing the flag first keeps the cancel callbacks silent, so
        /// the only response published for a timeout is the "Timeout" one below.
        /// </summary>
        private void TransactionTimedOut(object state)
        {
            _sendCancelResponse = false;
            CancelCurrentTransaction();
            MessageBus.Send(new Mp200PaymentResponse
            {
                ResultStatus = false,
                ResultText = "Timeout",
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });
        }
        
        /// <summary>
        /// Copies the card, address, invoice, clerk and customer fields onto the shared gateway
        /// object and runs the call synchronously on the current thread. ResultStatus comes from
        /// the gateway's ResultCode, not from the call's return value.
        /// </summary>
        private void SendTransactionToUSAePay(string transactionCommand)
        {
            //Timeout in seconds
            _usaepay.Timeout = TransactionTimeout;

            //Required fields
            _usaepay.Amount = _easyIntegrator.TransFields.AmountTotal;
            _usaepay.CardHolder = _easyIntegrator.TransFields.BillingName;
            _usaepay.CardNumber = _easyIntegrator.TransFields.AccountData;
            _usaepay.CardExp = _easyIntegrator.TransFields.AccountExpirationDate;

            _usaepay.Cvv2 = _easyIntegrator.TransFields.CVVNumber;
            _usaepay.AvsStreet = _easyIntegrator.TransFields.BillingStreetAddress;
            _usaepay.AvsZip = _easyIntegrator.TransFields.BillingZip;
            _usaepay.Invoice = _easyIntegrator.TransFields.TransactionReference;
            _usaepay.Clerk = _easyIntegrator.TransFields.Cashier;
            _usaepay.CustID = _easyIntegrator.Customer.CustomerRef;

            // Any command other than Sale reaches AuthOnly(); in practice only Auth is routed here
            // besides Sale.
            var transactionSuccess = transactionCommand == USAePayTransactionTypes.Sale ? _usaepay.Sale() : _usaepay.AuthOnly();
            _gotResult = true;

            // Amounts are reported in hundredths, so a total of 12.34 becomes 1234. This expected
            // figure is used only when an approval comes back without an AuthAmount.
            var expectedAmount = _easyIntegrator.TransFields.AmountTotal* 100;
            var parsedAuthAmount = StaticMethods.ParseDecimal(_usaepay.AuthAmount)* 100;
            MessageBus.Send(new Mp200PaymentResponse
            {
                AuthAmount = _usaepay.ResultCode.Equals(USAePayResultCodes.Approved) &&
                             string.IsNullOrEmpty(_usaepay.AuthAmount) ? expectedAmount.ToString() : parsedAuthAmount.ToString(),
                AuthCode = _usaepay.AuthCode,
                AvsResponseCode = _usaepay.AvsResultCode,
                AvsResponseText = _usaepay.AvsResult,
                MaskedAccountNum = _usaepay.CardNumber.MaskAccountNumber(),
                CardType = _easyIntegrator.TransFields.AccountData.GetNonXmlCardType(),
                CardEntryMode = "Manual",
                CvResponseCode = _usaepay.Cvv2ResultCode,
                CvResponseText = _usaepay.Cvv2Result,
                IsDuplicate = _usaepay.IsDuplicate.ToString(),
                ProcRefNum = _usaepay.ProcRefNum,
                RefNum = _usaepay.ResultRefNum,
                ResultStatus = _usaepay.ResultCode.Equals(USAePayResultCodes.Approved),
                ResultText = _usaepay.ResultCode.Equals(USAePayResultCodes.Approved) ||
                             string.IsNullOrEmpty(_usaepay.ErrorMesg) ? _usaepay.Result : _usaepay.ErrorMesg,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });
        }

        /// <summary>
        /// A force tries the stored original transaction first. If found, that transaction is
        /// captured by its UniqueTransId and reported as a "Token" entry. If not, a keyed post-auth
        /// is sent with the card fields and the supplied ApprovalNumber as the original auth code.
        /// Card type, masked number, expected amount and auth code in the response all follow the
        /// branch taken.
        /// </summary>
        private void SendCreditForce()
        {
            // Scale factor to hundredths, e.g. 20.00 becomes 2000.
            const int decimalPos = 100;
            string cardEntryMode = string.Empty;
            var originalTransaction = _tslClass.GetTransaction(_easyIntegrator.TransFields.OriginalUniqueTransRef);

            //Timeout in seconds
            _usaepay.Timeout = TransactionTimeout;

            if (originalTransaction != null)
            {
                cardEntryMode = "Token";
                // Only the reference of the original is passed; the amount and card on the gateway
                // object are not set on this branch.
                _usaepay.Capture(originalTransaction.UniqueTransId);
            }
            else
            {
                cardEntryMode = "Keyed";
                //Required fields
                _usaepay.Amount = _easyIntegrator.TransFields.AmountTotal;
                _usaepay.CardHolder = _easyIntegrator.TransFields.BillingName;
                _usaepay.CardNumber = _easyIntegrator.TransFields.AccountData;
                _usaepay.CardExp = _easyIntegrator.TransFields.AccountExpirationDate;

                _usaepay.Cvv2 = _easyIntegrator.TransFields.CVVNumber;
                _usaepay.AvsStreet = _easyIntegrator.TransFields.BillingStreetAddress;
                _usaepay.AvsZip = _easyIntegrator.TransFields.BillingZip;
                _usaepay.Invoice = _easyIntegrator.TransFields.TransactionReference;
                _usaepay.Clerk = _easyIntegrator.TransFields.Cashier;
                _usaepay.CustID = _easyIntegrator.Customer.CustomerRef;

                _usaepay.OrigAuthCode = _easyIntegrator.TransFields.ApprovalNumber;
                _usaepay.PostAuth();
            }
            _gotResult = true;
            // Captures fall back to the original's processed amount and keyed forces to the
            // current total; either way, it is used only when an approval lacks an AuthAmount.
            var expectedAmount = (originalTransaction != null ? originalTransaction.AmountProcessed : _easyIntegrator.TransFields.AmountTotal) * decimalPos;
            var parsedAuthAmount = StaticMethods.ParseDecimal(_usaepay.AuthAmount) * decimalPos;
            MessageBus.Send(new Mp200PaymentResponse
            {
                AuthAmount = _usaepay.ResultCode.Equals(USAePayResultCodes.Approved) &&
                             string.IsNullOrEmpty(_usaepay.AuthAmount) ? expectedAmount.ToString() : parsedAuthAmount.ToString(),
                AuthCode = originalTransaction != null ? _usaepay.AuthCode : _usaepay.OrigAuthCode,
                AvsResponseCode = _usaepay.AvsResultCode,
                AvsResponseText = _usaepay.AvsResult,
                MaskedAccountNum = originalTransaction != null
                    ? "************" + originalTransaction.MaskedAccount.LastFourCharacters()
                    : _usaepay.CardNumber.MaskAccountNumber(),
                CardType = originalTransaction != null
                    ? originalTransaction.AccountCardType
                    : _easyIntegrator.TransFields.AccountData.GetNonXmlCardType(),
                CardEntryMode = cardEntryMode,
                CvResponseCode = _usaepay.Cvv2ResultCode,
                CvResponseText = _usaepay.Cvv2Result,
                IsDuplicate = _usaepay.IsDuplicate.ToString(),
                ProcRefNum = _usaepay.ProcRefNum,
                RefNum = _usaepay.ResultRefNum,
                ResultStatus = _usaepay.ResultCode.Equals(USAePayResultCodes.Approved),
                ResultText = _usaepay.ResultCode.Equals(USAePayResultCodes.Error)
                    ? _usaepay.ErrorMesg
                    : _usaepay.Result,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });
        }

        /// <summary>
        /// With DefaultToManual set, the flag is cleared and a "Transaction Cancelled" response is
        /// published whatever _sendCancelResponse holds; the terminal is left alone. Otherwise only
        /// a pending terminal request can be cancelled, and the outcome comes back through
        /// TransactionCanceled or CancellationError. Gateway calls run synchronously and are not
        /// reached by this method.
        /// </summary>
        public void CancelCurrentTransaction()
        {
            if (DefaultToManual)
            {
                DefaultToManual = false;
                MessageBus.Send(new Mp200PaymentResponse
                {
                    ResultStatus = false,
                    ResultText = "Transaction Cancelled",
                    Timestamp = DateTime.Now.ToString(),
                    BatchNumber = _usaepay.Batch
                });
                return;
            }
            // No request, or one that already has a Result, makes this a no-op, and the timeout
            // timer is left running in that case.
            if (_currentRequest == null || _currentRequest.Result != null)
                return;
            _currentRequest.CancelTransaction(TransactionCanceled, CancellationError);
            // Disposed after the cancel is requested so the timeout cannot fire again for the same
            // request.
            _transactionTimeoutTimer?.Dispose();
        }

        /// <summary>
        /// Reports a failed cancel only for a software cancel; _gotResult is not changed here.
        /// </summary>
        private void CancellationError(MiddlewareException ex)
        {
            if (!_sendCancelResponse) return;
            MessageBus.Send(new Mp200PaymentResponse
            {
                ResultStatus = false,
                ResultText = ex.Message,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });
        }

        /// <summary>
        /// Marks the result as received in every case, but publishes only for a software cancel. A
        /// timeout has already sent its own response, and an abort stays silent.
        /// </summary>
        private void TransactionCanceled(string message)
        {
            _gotResult = true;
            if (!_sendCancelResponse) return;
            MessageBus.Send(new Mp200PaymentResponse
            {
                ResultStatus = false,
                ResultText = message,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });
        }

        /// <summary>
        /// Relays middleware progress text to the progress label, flagged as a waiting message.
        /// </summary>
        private void TransactionStatusUpdated(string status)
        {
            MessageBus.Send(new UpdateProgressLabel {Text = "Processing on Terminal: " + status, IsWaitingMessage = true});
        }

        /// <summary>
        /// Stops the timeout first so it cannot fire after a real result. It also turns off
        /// software cancel and clears the request handle, so later cancels become no-ops. The
        /// middleware result is then mapped to a response. AVS, CreditCard and CVC may each be
        /// null; missing parts give empty strings, and a missing card or entry mode gives "N/A".
        /// Only this path includes the TransactionKey.
        /// </summary>
        private void TransactionCompleted(string status, TransactionResult result)
        {
            _transactionTimeoutTimer?.Dispose();
            _easyIntegrator.AllowSoftwareCancel = false;
            _gotResult = true;
            _currentRequest = null;
            var expectedAmount = _easyIntegrator.TransFields.AmountTotal * 100;
            var parsedAuthAmount = StaticMethods.ParseDecimal(result.AuthAmount) * 100;
            MessageBus.Send(new Mp200PaymentResponse
            {
                AuthAmount = result.ResultCode.Equals(USAePayResultCodes.Approved) &&
                             string.IsNullOrEmpty(result.AuthAmount) ? expectedAmount.ToString() : parsedAuthAmount.ToString(),
                AuthCode = result.AuthCode,
                AvsResponseCode = (result.AVS == null) ? string.Empty : result.AVS.ResultCode,
                AvsResponseText = (result.AVS == null) ? string.Empty : result.AVS.Result,
                MaskedAccountNum = (result.CreditCard == null) ? string.Empty : result.CreditCard.Number.MaskAccountNumber(),
                CardType = (result.CreditCard == null) ? string.Empty : CardTypeParser.ParseUsaEpayCardType(result.CreditCard.Type),
                CardEntryMode = (result.CreditCard?.EntryMode == null) ? "N/A" : result.CreditCard.EntryMode.ToString(),
                CvResponseCode = (result.CVC == null) ? string.Empty : result.CVC.ResultCode,
                CvResponseText = (result.CVC == null) ? string.Empty : result.CVC.Result,
                IsDuplicate = result.IsDuplicate,
                ProcRefNum = result.ProcRefNum,
                RefNum = result.RefNum,
                ResultStatus = result.ResultCode.Equals(USAePayResultCodes.Approved),
                ResultText = result.ResultCode.Equals(USAePayResultCodes.Error) ? result.Error : result.Result,
                TransactionKey = result.TransactionKey,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });
        }

        /// <summary>
        /// Looks up the original transaction and voids it at the gateway by its UniqueTransId. The
        /// response describes the original's auth code, amount and card, together with the void's
        /// own status. When the original is missing, GetOriginalTransaction has already published
        /// the failure, so this simply returns.
        /// </summary>
        private void VoidTransaction()
        {
            const int decimalPos = 100;

            var originalTransaction = GetOriginalTransaction();
            if (originalTransaction == null)
                return;

            //Timeout in seconds
            _usaepay.Timeout = TransactionTimeout;

            var transactionSuccess = _usaepay.Void(originalTransaction.UniqueTransId);
            _gotResult = true;
            MessageBus.Send(new Mp200PaymentResponse
            {
                AuthCode = originalTransaction.ApprovalNumberResult,
                AuthAmount = (originalTransaction.AmountProcessed * decimalPos).ToString(),
                MaskedAccountNum = "************" + originalTransaction.MaskedAccount.LastFourCharacters(),
                CardType = originalTransaction.AccountCardType,
                ResultStatus = transactionSuccess,
                ResultText = _usaepay.ResultCode.Equals(USAePayResultCodes.Error) ? _usaepay.ErrorMesg : _usaepay.Result,
                RefNum = _usaepay.ResultRefNum,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });
        }

        /// <summary>
        /// Standalone keyed credit: copies the card fields onto the gateway and calls Credit(). The
        /// response amount is read back from the gateway's Amount, scaled to hundredths.
        /// </summary>
        private void SendCreditReturn()
        {

            //Required fields
            _usaepay.Amount = _easyIntegrator.TransFields.AmountTotal;
            _usaepay.CardHolder = _easyIntegrator.TransFields.BillingName;
            _usaepay.CardNumber = _easyIntegrator.TransFields.AccountData;
            _usaepay.CardExp = _easyIntegrator.TransFields.AccountExpirationDate;

            _usaepay.Cvv2 = _easyIntegrator.TransFields.CVVNumber;
            _usaepay.AvsStreet = _easyIntegrator.TransFields.BillingStreetAddress;
            _usaepay.AvsZip = _easyIntegrator.TransFields.BillingZip;
            _usaepay.Invoice = _easyIntegrator.TransFields.TransactionReference;
            _usaepay.Clerk = _easyIntegrator.TransFields.Cashier;

            var transactionSuccess = _usaepay.Credit();
            _gotResult = true;

            MessageBus.Send(new Mp200PaymentResponse
            {
                AuthCode = _usaepay.AuthCode,
                AuthAmount = (_usaepay.Amount * 100).ToString(),
                AvsResponseText = _usaepay.AvsResult,
                AvsResponseCode = _usaepay.AvsResultCode,
                MaskedAccountNum = _usaepay.CardNumber.MaskAccountNumber(),
                CardType = _easyIntegrator.TransFields.AccountData.GetNonXmlCardType(),
                CvResponseText = _usaepay.Cvv2Result,
                CvResponseCode = _usaepay.Cvv2ResultCode,
                ResultStatus = transactionSuccess,
                ResultText = _usaepay.ResultCode.Equals(USAePayResultCodes.Error) ? _usaepay.ErrorMesg : _usaepay.Result,
                RefNum = _usaepay.ResultRefNum,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });
        }

        /// <summary>
        /// Refunds against an earlier transaction. It needs OriginalUniqueTransRef to locate the
        /// stored original, then passes that original's TransactionReference and the current total
        /// as a string to the gateway. So the amount refunded is the one requested now, not the
        /// original amount.
        /// </summary>
        private void RefundTransaction()
        {
            if (string.IsNullOrEmpty(_easyIntegrator.TransFields.OriginalUniqueTransRef))
            {
                // This early failure response carries no BatchNumber, unlike most others.
                MessageBus.Send(new Mp200PaymentResponse
                {
                    ResultStatus = false,
                    ResultText = "Credit Return requires a unique transaction reference.",
                    Timestamp = DateTime.Now.ToString()
                });
                return;
            }
            
            var originalTransaction = GetOriginalTransaction();
            if (originalTransaction == null)
                return;

            //Timeout in seconds
            _usaepay.Timeout = TransactionTimeout;

            var transactionSuccess = _usaepay.Refund(originalTransaction.TransactionReference, _easyIntegrator.TransFields.AmountTotal.ToString());
            _gotResult = true;
            MessageBus.Send(new Mp200PaymentResponse
            {
                AuthCode = _usaepay.AuthCode,
                AuthAmount = (_easyIntegrator.TransFields.AmountTotal * 100).ToString(),
                AvsResponseText = _usaepay.AvsResult,
                AvsResponseCode = _usaepay.AvsResultCode,
                MaskedAccountNum = "************" + originalTransaction.MaskedAccount.LastFourCharacters(),
                CardType = originalTransaction.AccountCardType,
                CvResponseText = _usaepay.Cvv2Result,
                CvResponseCode = _usaepay.Cvv2ResultCode,
                ResultStatus = transactionSuccess,
                ResultText = _usaepay.ResultCode.Equals(USAePayResultCodes.Error) ? _usaepay.ErrorMesg : _usaepay.Result,
                RefNum = _usaepay.ResultRefNum,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch
            });

        }

        /// <summary>
        /// Adds a tip to an earlier transaction. Command, RefNum, Amount and Tip are set on the
        /// gateway, and the generic Process() call runs the adjustment. The response reports the
        /// gateway's Amount in hundredths and the tip amount as sent.
        /// </summary>
        private void AdjustTransaction()
        {
            if (string.IsNullOrEmpty(_easyIntegrator.TransFields.OriginalUniqueTransRef))
            {
                MessageBus.Send(new Mp200PaymentResponse
                {
                    ResultStatus = false,
                    ResultText = "Add Tip requires a unique transaction reference.",
                    Timestamp = DateTime.Now.ToString()
                });
                return;
            }

            var originalTransaction = GetOriginalTransaction();
            if (originalTransaction == null)
                return;

            //Timeout in seconds
            _usaepay.Timeout = TransactionTimeout;

            //Required fields
            _usaepay.Command = USAePayTransactionTypes.Adjust;
            // The original's UniqueTransId identifies which transaction is adjusted.
            _usaepay.RefNum = originalTransaction.UniqueTransId;
            _usaepay.Amount = _easyIntegrator.TransFields.AmountTotal;
            _usaepay.Tip = _easyIntegrator.TransFields.AmountTip;
          
            var transactionSuccess = _usaepay.Process();
            _gotResult = true;
            MessageBus.Send(new Mp200PaymentResponse
            {
                AuthCode = _usaepay.AuthCode,
                AuthAmount = (_usaepay.Amount * 100).ToString(),
                AvsResponseText = _usaepay.AvsResult,
                AvsResponseCode = _usaepay.AvsResultCode,
                MaskedAccountNum = "************" + originalTransaction.MaskedAccount.LastFourCharacters(),
                CardType = originalTransaction.AccountCardType,
                CvResponseText = _usaepay.Cvv2Result,
                CvResponseCode = _usaepay.Cvv2ResultCode,
                ResultStatus = transactionSuccess,
                ResultText = _usaepay.ResultCode.Equals(USAePayResultCodes.Error) ? _usaepay.ErrorMesg : _usaepay.Result,
                RefNum = _usaepay.ResultRefNum,
                Timestamp = DateTime.Now.ToString(),
                BatchNumber = _usaepay.Batch,
                TipAmount = _usaepay.Tip.ToString()
            });
        }

        /// <summary>
        /// Finds the stored transaction by OriginalUniqueTransRef through ITslClass. When none
        /// exists, it publishes the failure itself and returns null, so callers only need to stop.
        /// SendCreditForce does its own lookup instead, because a missing original is a valid case
        /// there.
        /// </summary>
        private TransactionDetails GetOriginalTransaction()
        {
            var originalTransaction = _tslClass.GetTransaction(_easyIntegrator.TransFields.OriginalUniqueTransRef);
            if (originalTransaction == null)
            {
                MessageBus.Send(new Mp200PaymentResponse
                {
                    ResultStatus = false,
                    ResultText = "Could not find original transaction.",
                    Timestamp = DateTime.Now.ToString()
                });
            }

            return originalTransaction;
        }

        /// <summary>
        /// Reports the flag kept by the load callbacks and DoTransaction; it does not contact the
        /// terminal.
        /// </summary>
        public bool IsActive()
        {
            return IsActivated;
        }

        /// <summary>
        /// Closes the batch through the gateway, not the terminal. The returned transaction count
        /// and total are stored as the integrator's credit count and settled amount.
        /// </summary>
        public void CloseBatch()
        {
            var batchInfo = _usaepay.CloseBatch("0");
            _easyIntegrator.CloseBatchFields = new HardwareLibrary.CloseBatchFields
            {
                CreditCount = batchInfo.TransactionCount, 
                CreditSettled = batchInfo.Total
            };
        }

        /// <summary>
        /// True from the start of a transaction until one of the paths that reset _gotResult has
        /// run.
        /// </summary>
        public bool WaitingForResult()
        {
            return !_gotResult;
        }

        /// <summary>
        /// The members from here on satisfy the device interfaces without talking to hardware. The
        /// void ones do nothing, and most of the rest return false or null; GetUserControl and
        /// DisplayText are the exceptions.
        /// </summary>
        public void HardReset()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns false whether or not the terminal is loaded; IsActive reports the actual state.
        /// </summary>
        public bool CheckConnection()
        {
            return false;
        }

        public void OpenPort()
        {
        }

        public void SetActive(bool active)
        {
        }

        public void Online()
        {
        }

        public void StopReading()
        {
        }

        public void Offline()
        {
        }

        public void SetCard(bool debitEnabled)
        {
        }

        public bool ForceOnLine()
        {
            return false;
        }

        public void SetPort(string portName)
        {
        }

        public bool RequestSignature()
        {
            return false;
        }

        public bool DisplayText(string text)
        {
            _easyIntegrator.ResultsFields.ResultMessage = "Invalid transaction type.";
            return false;
        }

        public bool GetSignaturePic(string signature, string fileName)
        {
            return false;
        }

        public bool Reboot()
        {
            return false;
        }

        public bool ShowForm()
        {
            return false;
        }

        /// <summary>
        /// Resolves IMp200Control from the container and casts it. The cast throws
        /// InvalidCastException if the registered instance is not a UserControl.
        /// </summary>
        public UserControl GetUserControl()
        {
            return (UserControl)IOC.Kernel.Container.GetInstance<IMp200Control>();
        }

        public void DisplayApproval(bool wasApproved)
        {
        }

        public void Prepare(string amount)
        {
        }

        public void SetMsr(byte[] config)
        {
        }

        public void ResetPinpad()
        {
            
        }

        public void Displayline(string line)
        {
        }

        public bool WaitForSignature()
        {
            return false;
        }

        public bool GetSignature(string approval)
        {
            return false;
        }

        public void PromptForSignature()
        {
        }

        public bool RetrieveSignature(ref string signature, string approval)
        {
            return false;
        }

        public void SendResult(bool isApproved, string approvalResult)
        {
        }

        public void CleanUp()
        {
        }

        public bool FindTheDevice(bool forceIt)
        {
            return false;
        }

        public void Authorize(double amount, string transType)
        {
        }

        public void SetIngenicoSwipeFields()
        {
        }


        public void PostTransaction(bool justSignature)
        {
        }

        public bool GetSignature(string approval, string Get_SignatureProperty)
        {
            return false;
        }

        /// <summary>
        /// Returns null, so no PIN is captured through this interface; the terminal handles card
        /// entry during its own transaction.
        /// </summary>
        public string GetPin(string account, bool strictDebit, bool isReturn, decimal amt)
        {
            return null;
        }

        /// <summary>
        /// Returns false and leaves error unchanged, so callers get no message explaining the
        /// failure.
        /// </summary>
        public bool ValidateSetup(ref string error)
        {
            return false;
        }

        public bool UpdateImage(string file)
        {
            return false;
        }

        /// <summary>
        /// Returns null, as does TestGiftGetSwipe; no swipe is read on this device.
        /// </summary>
        public string TestGetSwipe()
        {
            return null;
        }

        public string TestGiftGetSwipe()
        {
            return null;
        }
    }
}
