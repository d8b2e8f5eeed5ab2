/*
 * Accepts a command request as XML, repairs and parses it, loads setup and checks the location and
 * computer ids, then dispatches the command to the injected integrator and turns the integrator's
 * result fields into one flat XML Results element. For most payment, customer, report and device
 * commands it also opens a transaction record. Before the call, that record may replace the
 * incoming reference with a stored one, and after the call it sends its data. The parsed document,
 * the transaction record, the short-token flag and the captured foreground window live on the
 * instance, and each query overwrites them. Message-bus handlers registered in the constructor
 * also update some of this state. Serializing the normal results clears the integrator as its last
 * step.
 */
using ZalraVex.Interface;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Xml;


using System.Web.Services.Protocols;

namespace RentaLia
{
    /// <summary>
    /// Turns one XML request into one XML reply by driving the IEasyIntegrator resolved at
    /// construction, keeping per-request state in the fields below.
    /// </summary>
    public class EiManager
    {
        /// <summary>
        /// Attribute names written onto the Results element; a caller reading the reply looks
        /// attributes up by these exact strings.
        /// </summary>
        private const string ACCOUNTCARDTYPE = "AccountCardType";
        private const string ACCOUNTEXPIRYDATE = "AccountExpiryDate";
        private const string ACCOUNTENTRYMETHOD = "AccountEntryMethod";
        private const string ACCOUNTHASH = "AccountHash";
        private const string APPROVALNUMBERRESULT = "ApprovalNumberResult";
        private const string AVSRESPONSECODE = "AVSResponseCode";
        private const string AVSRESPONSETEXT = "AVSResponseText";
        private const string BATCHNUMBER = "BatchNumber";
        private const string BILLINGNAME = "BillingName";
        private const string CVVRESPONSECODE = "CVVResponseCode";
        private const string CVVRESPONSETEXT = "CVVResponseText";
        private const string MASKEDACCOUNT = "MaskedAccount";
        private const string RESULTMESSAGE = "ResultMessage";
        private const string RESULTSTATUS = "ResultStatus";
        private const string SIGNATURE = "Signature";
        private const string TRANSACTIONTYPE = "TransactionType";
        private const string UNIQUETRANSID = "UniqueTransID";
        private const string AMOUNTBALANCE = "AmountBalance";
        private const string AMOUNTPROCESSED = "AmountProcessed";
        private const string AMOUNT_TIPPED = "AmountTipped";
        private const string CARDNICKNAME = "CardNickname";
        private const string AuthorizationModeField = "AuthorizationMode";
        private const string CurrencyIndicatorField = "CurrencyIndicator";
        private const string AIDField = "AID";
        private const string TVRField = "TVR";
        private const string IADField = "IAD";
        private const string TSIField = "TSI";
        private const string ARCField = "ARC";
        private const string CardHolderVerificationMethodField = "CardHolderVerificationMethod";
        private const string EMVOfflineDataField = "EMVOfflineData";


        /// <summary>
        /// Returned verbatim by the ProcessID command; nothing in this class assigns it.
        /// </summary>
        internal static string processID = "";
        internal static string TRUE = "True";
        internal static string FALSE = "False";
        internal static string YES = "Yes";
        internal static string NO = "No";
        private RequestDone _requestDone;
        /// <summary>
        /// Obtained from the container once per manager; every query reuses this same integrator
        /// and relies on Ei.Clear to reset it between requests.
        /// </summary>
        public IEasyIntegrator Ei;
        /// <summary>
        /// Reused for every request: LoadXml in query replaces its whole content, so _elem always
        /// points at the current request's root.
        /// </summary>
        private readonly XmlDocument _doc;
        private XmlElement _elem;
        /// <summary>
        /// Window that had focus when the current query started, restored when the window-closed
        /// message arrives.
        /// </summary>
        private IntPtr _currentFocus;

        /// <summary>
        /// Transaction record for the current request; it stays set after query returns so
        /// getResultsFieldsAsXml can read its short external id, and is dropped when the next query
        /// starts.
        /// </summary>
        private ITslClass _tslClass;


        /// <summary>
        /// When true and a transaction record exists, replies carry the record's short id instead
        /// of the processor's UniqueTransID.
        /// </summary>
        private bool _useShortToken = true;
        public EiManager()
        {
            // The integrator's log is handed the integrator itself right after resolution, before
            // any handler below can fire.
            Ei = IOC.Kernel.Container.GetInstance<IEasyIntegrator>();
            Ei.Log.setEI(Ei);
            _doc = new XmlDocument();
            MessageBus.Receive<RequestDone>(this, message => _requestDone = message);
            MessageBus.Receive<UseShortTokenMessage>(this, message => _useShortToken = message.UseShortToken);
            // Setup completing asks Communications to stop with reason "Setup" and then sets its
            // AllDone event.
            MessageBus.Receive<SetupCompleted>(this, message =>
            {
                Communications.requestToStop("Setup", true, false);
                Communications.AllDone.Set();
            });
            // Gives focus back to the window captured at the start of the last query.
            MessageBus.Receive<BritetecWindowClosed>(this, (message =>
            {
                StaticMethods.SetForegroundWindow(_currentFocus);
            }));
        }

        /// <summary>
        /// Builds a single Results element whose attributes hold the batch number, status and
        /// per-type credit, debit and gift counts. On any exception it returns the exception's
        /// message text instead of XML, so the caller gets a plain string. Unlike
        /// getResultsFieldsAsXml it does not clear the integrator.
        /// </summary>
        private string getCloseBatchFieldsAsXml()
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml("<Results/>");
                var results = doc.DocumentElement;

                results.SetAttribute(BATCHNUMBER, Ei.ResultsFields.BatchNumber);
                // Booleans are mapped explicitly to lowercase "true"/"false", because
                // bool.ToString would give "True"; numeric counts use their own ToString.
                results.SetAttribute(RESULTSTATUS, Ei.ResultsFields.ResultStatus ? "true" : "false");
                results.SetAttribute(RESULTMESSAGE, Ei.ResultsFields.ResultMessage);
                results.SetAttribute("CreditCount", Ei.CloseBatchFields.CreditCount.ToString());
                results.SetAttribute("CreditResultMessage", Ei.CloseBatchFields.CreditResultMessage);
                results.SetAttribute("CreditSettled", Ei.CloseBatchFields.CreditSettled.ToString());
                results.SetAttribute("CreditSubmitted", Ei.CloseBatchFields.CreditSubmitted.ToString());
                results.SetAttribute("DebitCount", Ei.CloseBatchFields.DebitCount.ToString());
                results.SetAttribute("DebitResultMessage", Ei.CloseBatchFields.DebitResultMessage.ToString());
                results.SetAttribute("DebitSettled", Ei.CloseBatchFields.DebitSettled.ToString());
                results.SetAttribute("DebitSubmitted", Ei.CloseBatchFields.DebitSubmitted.ToString());
                results.SetAttribute("GiftCount", Ei.CloseBatchFields.GiftCount.ToString());
                results.SetAttribute("GiftSettled", Ei.CloseBatchFields.GiftSettled.ToString());
                results.SetAttribute("GiftSubmitted", Ei.CloseBatchFields.GiftSubmitted.ToString());
                return doc.OuterXml;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Flattens result, customer, transaction and EMV fields into attributes of a Results root
        /// and appends Receipt, FormFields and ReportsFields child elements. Any exception while
        /// building returns just the exception message. The finally block runs on both paths, so
        /// the duplicate checker and Ei.Clear are handled even when the reply is an error string.
        /// </summary>
        private string getResultsFieldsAsXml()
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml("<Results/>");
                var results = doc.DocumentElement;

                // eiVersion is filled only by the EIVersion command; otherwise the version query
                // stored on Ei.Version for this request is reported.
                results.SetAttribute("EIVersion", string.IsNullOrEmpty(Ei.ResultsFields.eiVersion) ? Ei.Version : Ei.ResultsFields.eiVersion);
                results.SetAttribute(ACCOUNTCARDTYPE, Ei.ResultsFields.AccountCardType);
                results.SetAttribute(ACCOUNTEXPIRYDATE, Ei.ResultsFields.AccountExpiryDate);
                results.SetAttribute(ACCOUNTENTRYMETHOD, Ei.ResultsFields.AccountEntryMethod);
                results.SetAttribute(ACCOUNTHASH, Ei.ResultsFields.AccountHash);
                results.SetAttribute(AMOUNTBALANCE, Ei.ResultsFields.AmountBalance.ToString());
                results.SetAttribute(AMOUNTPROCESSED, Ei.ResultsFields.AmountProcessed.ToString());
                results.SetAttribute(AMOUNT_TIPPED, Ei.ResultsFields.AmountTipped.ToString());
                results.SetAttribute(APPROVALNUMBERRESULT, Ei.ResultsFields.ApprovalNumberResult);
                results.SetAttribute(AVSRESPONSECODE, Ei.ResultsFields.AVSResponseCode);
                results.SetAttribute(AVSRESPONSETEXT, Ei.ResultsFields.AVSResponseText);
                results.SetAttribute(BATCHNUMBER, Ei.ResultsFields.BatchNumber);
                results.SetAttribute(BILLINGNAME, Ei.ResultsFields.BillingName);
                results.SetAttribute(CVVRESPONSECODE, Ei.ResultsFields.CVVResponseCode);
                results.SetAttribute(CVVRESPONSETEXT, Ei.ResultsFields.CVVResponseText);
                // The masked account from the results is passed through MaskAccountNumber before
                // it is written.
                results.SetAttribute(MASKEDACCOUNT, StaticMethods.MaskAccountNumber(Ei.ResultsFields.MaskedAccount));
                results.SetAttribute(RESULTMESSAGE, Ei.ResultsFields.ResultMessage);
                results.SetAttribute(RESULTSTATUS, Ei.ResultsFields.ResultStatus ? "true" : "false");
                results.SetAttribute(SIGNATURE, Ei.ResultsFields.Signature);
                results.SetAttribute(TRANSACTIONTYPE, Ei.ResultsFields.TransactionType);
                results.SetAttribute(CARDNICKNAME, Ei.ResultsFields.CardNickname);
                // With a transaction record present and short tokens enabled, the short external
                // id is returned in place of the processor's UniqueTransID. query resets
                // _useShortToken to true as each request starts, so a UseShortTokenMessage affects
                // one request only.
                results.SetAttribute(UNIQUETRANSID, _tslClass != null && _useShortToken ? _tslClass.ExternalTransactionId : Ei.ResultsFields.UniqueTransID);
                results.SetAttribute(AuthorizationModeField, Ei.ResultsFields.AuthorizationMode);
                results.SetAttribute(CurrencyIndicatorField, Ei.ResultsFields.CurrencyIndicator);
                results.SetAttribute(AIDField, Ei.ResultsFields.AID);
                results.SetAttribute(TVRField, Ei.ResultsFields.TVR);
                results.SetAttribute(IADField, Ei.ResultsFields.IAD);
                results.SetAttribute(TSIField, Ei.ResultsFields.TSI);
                results.SetAttribute(ARCField, Ei.ResultsFields.ARC);
                results.SetAttribute(CardHolderVerificationMethodField, Ei.ResultsFields.CardHolderVerificationMethod);
                results.SetAttribute(EMVOfflineDataField, Ei.ResultsFields.EMVOfflineData);
              
                // This check only logs. If Customer is null, the next line throws, the catch
                // returns the exception message as the reply, and the finally block still runs.
                if (Ei.Customer == null)
                {
                    Ei.Log.log("EIManager.getResultsFieldsAsXml - Customer object is null and will throw exception.",Verbosity.Info);
                }
                results.SetAttribute("CustomerRef", Ei.Customer.CustomerRef);
                results.SetAttribute("PaymentID", Ei.Customer.PaymentID);
                results.SetAttribute("ScheduledPayments", Ei.Customer.customerFields.ScheduledPayments.ToString());
                results.SetAttribute("AmountTotal", Ei.TransFields.AmountTotal.ToString());
                results.SetAttribute("ApprovalNumber", Ei.TransFields.ApprovalNumber);
                results.SetAttribute("LocationID", Ei.ResultsFields.LocationID);
                results.SetAttribute("TokenSaved", Ei.ResultsFields.TokenSaved ? "true" : "false");

                //Receipt
                var Receipt = StaticMethods.GetElement(results, "Receipt", true);
                Ei.ResultsFields.receiptFields.getReceiptFieldsAsXml(Receipt);
                // Only debit, credit, void and gift transaction types also get the receipt as a
                // Receipt attribute; every type gets the Receipt child element filled above.
                if ((Trans.isDebit(Ei.ResultsFields.TransactionType) ||
                Trans.isCredit(Ei.ResultsFields.TransactionType) ||
                Trans.isVoid(Ei.ResultsFields.TransactionType)) || Trans.isGift(Ei.ResultsFields.TransactionType)) results.SetAttribute("Receipt", Ei.ResultsFields.Receipt);

                // Customer fields write themselves into the same document, so they must be added
                // before OuterXml is taken.
                Ei.Customer.customerFields.setFields(doc, Ei);

                //Form 
                var formFields = StaticMethods.GetElement(results, "FormFields", true); Ei.FormFields.SetResults(formFields);

                var reportsFields = StaticMethods.GetElement(results, "ReportsFields", true);
                // ReportData is carried as an attribute on the ReportsFields child, not on the
                // root.
                reportsFields.SetAttribute("ReportData", Ei.ReportsFields.ReportData);

                return doc.OuterXml;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                // The duplicate checker is marked complete only when the device is an IPax that
                // reported no error. It is set to null in every case, so it never carries over to
                // the next request.
                if (Ei.PaxDupChecker!=null)
                {
                    if (Ei.TheDevice is IPax ipax) if (!ipax.ErrorDetected) Ei.PaxDupChecker.CompleteTransaction();
                    Ei.PaxDupChecker = null;
                }
                //clear is done last so that error reporting works right if there is an error.
                Ei.Clear();
            }
        }

        /// <summary>
        /// Decides whether a command needs transaction fields and a transaction record. Matching is
        /// exact and case-sensitive, so "creditsale" gives false. Commands such as Setup,
        /// ProcessID, PinpadLoaded, RequestSignature, Register and ShowForm are not listed, so they
        /// run without a record and without populated transaction fields.
        /// </summary>
        private static bool requireTransFields(string cmd)
        {
            return cmd.Equals("CreditSale") ||
             cmd.Equals("CreditAddTip") ||
             cmd.Equals("CreditAuth") ||
             cmd.Equals("CreditForce") ||
             cmd.Equals("CreditReturn") ||
             cmd.Equals("DebitSale") ||
             cmd.Equals("DebitReturn") ||
             cmd.Equals("CreditPostAuth") ||
             cmd.Equals("CreditSaveCard") ||
             cmd.Equals("Void") ||
             cmd.Equals("ACHSale") ||
             cmd.Equals("ACHReturn") ||
             cmd.Equals("CloseBatch") ||
             cmd.Equals("ReportOpenBatchToFile") ||
             cmd.Equals("ReportTransactionsToFile") ||
             cmd.Equals("GetReport") ||
             cmd.Equals("GiftAddValue") ||
             cmd.Equals("GiftBalance") ||
             cmd.Equals("GiftRedeem") ||
             cmd.Equals("GiftRedeemMax") ||
             cmd.Equals("GiftVoid") ||
             cmd.Equals("AddCheckPayment") ||
             cmd.Equals("AddCreditPayment") ||
             cmd.Equals("GetCustomerRef") ||
             cmd.Equals("SchedulePayments") ||
             cmd.Equals("UpdateCustomer") ||
             cmd.Equals("UpdateExpirationDate") ||
             cmd.Equals("UpdatePayments") ||
             cmd.Equals("DeletePayment") ||
             cmd.Equals("DeleteCustomer") ||
             cmd.Equals("DisplayText") ||
             cmd.Equals("ShowSignature") ||
             cmd.Equals("SaveSignatureAsBmp") ||
             cmd.Equals("SaveSignatureAsJpg") ||
             cmd.Equals("SaveSignatureAsPcl") ||
             cmd.Equals("ResetPinpad");
        }

        /// <summary>
        /// Returns a request string that query can load. Blank input becomes "&lt;Document/&gt;",
        /// and ETX characters are stripped. Input that parses is returned as is, whatever its root
        /// name. Input that fails to parse is cut down to a Document element: text before
        /// "&lt;Document" is dropped, and text after the first end marker is dropped. The repaired
        /// string is not parsed again here, so query's LoadXml is where any remaining damage
        /// surfaces.
        /// </summary>
        internal static string validateXml(string s)
        {
            try
            {
                s = s.Trim();
                if (string.IsNullOrEmpty(s)) return "<Document/>";// nothing 
                try
                {
                    // remove
                    s = System.Text.RegularExpressions.Regex.Replace(s, System.Convert.ToString(Communications.ETX), "");
                    // A null XmlResolver stops the parser from resolving external entities or DTDs
                    // while it checks the request.
                    var doc = new XmlDocument {XmlResolver = null};
                    doc.LoadXml(s);
                    var rootName = doc.DocumentElement.Name;
                    if (rootName.Equals("Document") || rootName.Equals("Devices")) return s;// nothing 
                }
                catch (Exception e)
                {
                    MessageBus.Send(new LogMessage {Text = "Error Parsing XML Error: 393 Exception: " + e.Message});
                    // If "<Document" does not occur at all, IndexOf gives -1, Substring throws,
                    // and the outer catch returns "<Document/>".
                    if (!s.StartsWith("<Document"))
                    {
                        int i = s.IndexOf("<Document");
                        s = s.Substring(i);
                    }

                    // A request with exactly one '>' is taken to be a self-closing element. For
                    // example, "<Document Command=\"Stop\"/>yy" has one '>', so the end marker is
                    // "/>" and the text is cut to "<Document Command=\"Stop\"/>".
                    var endmarker = "</Document>";
                    var numGts = s.Count(f => f == '>');
                    if (numGts == 1) endmarker = "/>";
                    if (s.EndsWith(endmarker)) return s;

                    int loc = s.IndexOf(endmarker);
                    s = s.Substring(0, loc + endmarker.Length);
                }
                return s;
            }
            catch
            {
                MessageBus.Send(new LogMessage {Text = "Can't recover XML file Error: 394"});
                return "<Document/>"; // nothing 
            }
        }

        /// <summary>
        /// Each request starts by dropping the previous request's transaction record and its
        /// subscriptions, so a new record exists only for commands in requireTransFields. The
        /// caller's foreground window is captured first so the BritetecWindowClosed handler can give
        /// focus back to it.
        /// </summary>
        internal string query(string xml)
        {
            if (_tslClass != null)
            {
                _tslClass.UnRegisterSubscriptions();
                _tslClass = null;
            }
            _useShortToken = true;
            try
            {
                _currentFocus = StaticMethods.GetForegroundWindow();

                // Repair happens before parsing, so stray leading or trailing text around the
                // Document element does not fail the request.
                xml = validateXml(xml);
                _doc.LoadXml(xml);
                _elem = _doc.DocumentElement;
                var cmd = _elem.GetAttribute("Command");

                // These four commands skip setup loading and the id checks, so they still answer
                // before any setup exists.
                if (!cmd.Equals("ProcessID") && !cmd.Equals("StopEIServer") && !cmd.Equals("EIVersion") && !cmd.Equals("Hash"))
                {
                    // A failed LoadSetup is tolerated only for Setup and SetDevices, which bring
                    // their own configuration; any other command fails with "Invalid Setup".
                    var isSetup = cmd.Equals("Setup") || cmd.Equals("SetDevices");
                    if (!Ei.LoadSetup(xml))
                        if (!isSetup)
                            throw new Exception("Invalid Setup");

                    // The ids are refetched when either stored id is blank or the stored computer
                    // id fails validation.
                    if (!isSetup && (string.IsNullOrWhiteSpace(Ei.ConfigFields.LocationId) || string.IsNullOrWhiteSpace(Ei.ConfigFields.ComputerId) || !Ei.ValidateComputerId()))
                    {
                        // FirstNonBlank prefers a freshly fetched value and falls back to the
                        // stored one. For example, FirstNonBlank("", "A") gives "A". When no
                        // computer id can be found either way, the command is not run and an
                        // error result is returned instead.
                        var newLocationId = FirstNonBlank(Ei.GetLocationId(false), Ei.ConfigFields.LocationId);
                        var newComputerId = FirstNonBlank(Ei.GetComputerId(newLocationId), Ei.ConfigFields.ComputerId);

                        if (string.IsNullOrEmpty(newComputerId))
                        {
                            var errorMessage = "Unable to get the ComputerID. Make sure you have a stable network connection and try again." + Environment.NewLine + "If the problem persists please contact Technical Support";
                            MessageBus.Send(new ShowAlertMessage { Message = errorMessage });

                            Ei.ResultsFields = new ResultsFields(Ei)
                            {
                                ResultStatus = false,
                                ResultMessage = errorMessage
                            };
                            MessageBus.Send(new LogMessage { Text = "EIServer is unable to resolve the ComputerId. This means the ComputerId has not previously been stored locally, and reaching out to the VTS failed." });
                            // The error reply is built, and the integrator cleared, before the
                            // finally block closes the progress window.
                            return getResultsFieldsAsXml();
                        }
                    }
                }
                // GetAttribute gives an empty string when the request has no ProxyVersion
                // attribute.
                Ei.SetProxyVersion(_elem.GetAttribute("ProxyVersion"));

                if (requireTransFields(cmd))
                {
                    Ei.TransFields.populateTransFields(_doc.DocumentElement);
                    _tslClass = IOC.Kernel.Container.GetInstance<ITslClass>();
                    // The stored-token lookup is skipped for a blank reference, for "0" and for
                    // references starting with "DT". When a stored record is found, its reference,
                    // expiry date and card type replace the request's values.
                    if (!string.IsNullOrWhiteSpace(Ei.TransFields.UniqueTransRef) && !Ei.TransFields.UniqueTransRef.Equals("0") && !Ei.TransFields.UniqueTransRef.StartsWith("DT"))
                    {
                        var dbTransaction = _tslClass.GetTransactionToken(Ei, Ei.TransFields.UniqueTransRef);
                        if (dbTransaction != null)
                        {
                            Ei.TransFields.UniqueTransRef = dbTransaction.UniqueTransRef;
                            Ei.TransFields.AccountExpirationDate = dbTransaction.AccountExpiryDate;
                            Ei.TransFields.AccountCardType = dbTransaction.AccountCardType;
                        }
                    }
                    // The record begins before FixTransactionReference normalises the reference
                    // for this command.
                    _tslClass.BeginTransaction();

                    Ei.TransFields.UniqueTransRef = StaticMethods.FixTransactionReference(Ei, cmd);

                    Ei.FsaTransFields.populateTransFields(_doc.DocumentElement);

                    // The device's id is reset so that an id from an earlier request is not
                    // reported for this one.
                    if (Ei.TheDevice!=null)
                        Ei.TheDevice.UniqueTransId = string.Empty;
                }
                MessageBus.Send(new LogMessage { Text = "COMMAND: " + cmd });

                // Customer fields are read from the request's CustomerFields child for customer
                // transactions and for UpdateCustomer.
                if (Trans.IsCustomerTransaction(cmd) || cmd.Equals("UpdateCustomer"))
                {
                    var customerFields = StaticMethods.GetElement(_doc.DocumentElement, "CustomerFields", true);
                    Ei.Customer.customerFields.populateCustomerFields(customerFields);
                }

                // Set for every request; getResultsFieldsAsXml falls back to this value when no
                // EIVersion command ran.
                Ei.Version = EIVersion.GetVersion(false);
                
                // Stop, ProcessID, Setup, StopEIServer, SetDevices and CloseBatch return from
                // inside the switch. They skip sending the transaction record and the BillingName
                // cleanup, and getResultsFieldsAsXml does not clear the integrator for them. Every
                // other case breaks and reaches the steps after the switch.
                switch (cmd)
                {
                    case "Stop":
                        Communications.requestToStop("Stopped by Proxy", true, true);
                        return "Stop";
                    case "ProcessID":
                        return processID;
                    case "Setup":
                        return this.Ei.Setup(xml);
                    case "StopEIServer":
                        MessageBus.Send(new LogMessage {Text = "Server Stopped"});
                        // Setting the flag and returning an empty reply is all this command does
                        // here.
                        Communications.RequestedToStop = true;
                        return "";
                    case "SetDevices":
                        return this.Ei.SetDevices(xml);
                    case "ResetPinpad":
                        this.Ei.ResetPinpad();
                        break;
                    case "PinpadLoaded":
                        Ei.ResultsFields.ResultStatus = Ei.PinpadLoaded();
                        break;
                    case "RequestSignature":
                        Ei.TransFields.TransType = "RequestSignature";
                        Ei.ResultsFields.ResultStatus = Ei.RequestSignature();
                        Ei.CloseDevices();

                        break;
                    case "AccountActive":
                        Ei.AccountActive();
                        break;
                    // Hash always replies with a false status and an empty message.
                    case "Hash":
                        Ei.ResultsFields.ResultMessage = string.Empty;
                        Ei.ResultsFields.ResultStatus = false;
                        break;
                    case "EIVersion":
                        Ei.ResultsFields.eiVersion = EIVersion.GetVersion(true);
                        Ei.ResultsFields.ResultStatus = true;
                        break;
                    case "Register":
                        string ret = "";
                        // Only the boolean result of Register is reported; the text returned
                        // through ret is discarded.
                        Ei.ResultsFields.ResultStatus = Ei.CertificateFields.Register(ref ret);
                        break;
                    case "CreditSaveCard":
                        // TransType is set only for the duration of the call and cleared
                        // afterwards. The reply reports a processed amount of zero and the type
                        // "CreditSaveCard".
                        Ei.TransFields.TransType = "CreditSaveCard";
                        Ei.CreditSaveCard();
                        Ei.ResultsFields.AmountProcessed = 0.0m;
                        Ei.ResultsFields.TransactionType = "CreditSaveCard";
                        Ei.TransFields.TransType = string.Empty;
                        break;
                    case "CreditSale":
                        Ei.CreditSale();
                        break;
                    case "CreditAddTip":
                        Ei.CreditAddTip();
                        break;
                    case "CreditAuth":
                        Ei.CreditAuth();
                        break;
                    case "CreditForce":
                        Ei.CreditForce();
                        break;
                    case "CreditReturn":
                        Ei.CreditReturn();
                        break;
                    case "DebitSale":
                        // The customer reference is cleared for debit, so the reply's CustomerRef
                        // is empty for these commands.
                        Ei.Customer.CustomerRef = string.Empty;
                        Ei.DebitSale();
                        break;
                    case "DebitReturn":
                        Ei.Customer.CustomerRef = string.Empty;
                        Ei.DebitReturn();
                        break;
                    case "Void":
                        Ei.GenericVoid();
                        break;
                    case "CloseBatch":
                        Ei.CloseBatch();
                        return getCloseBatchFieldsAsXml();// return because it's a special case.
                    case "ACHSale":
                        Ei.AchSale();
                        break;
                    case "ACHReturn":
                        Ei.AchReturn();
                        break;
                    case "UpdatePayments":
                        Ei.TransFields.TransType = "UpdatePayments";
                        Ei.TransFields.OriginalTransType = "UpdatePayments";
                        Ei.Customer.UpdatePayments(Ei.Customer.CustomerRef);
                        Ei.ResultsFields.TransactionType = "UpdatePayments";
                        break;
                    case "UpdateCustomer":
                        Ei.ShowProcessingDialog();
                        Ei.ResultsFields.ResultStatus = Ei.Customer.UpdateCustomer(Ei.Customer.CustomerRef);
                        break;
                    case "AddCheckPayment":
                        Ei.TransFields.TransType = "AddCheckPayment";
                        Ei.Customer.AddCheckPayment(Ei.Customer.CustomerRef);
                        Ei.TransFields.TransType = string.Empty;
                        Ei.ResultsFields.TransactionType = "AddCheckPayment";
                        break;
                    case "AddCreditPayment":
                        Ei.TransFields.TransType = "AddCreditPayment";
                        Ei.Customer.AddCreditPayment(Ei.Customer.CustomerRef);
                        Ei.TransFields.TransType = string.Empty;
                        Ei.ResultsFields.TransactionType = "AddCreditPayment";
                        break;
                    case "DeleteCustomer":
                        Ei.Customer.DeleteCustomer(Ei.Customer.CustomerRef);
                        break;
                    case "DeletePayment":
                        Ei.Customer.DeletePayment(Ei.Customer.CustomerRef, Ei.Customer.PaymentID);
                        break;
                    case "SchedulePayments":
                        // Results are replaced with a fixed failure, but this command is still in
                        // requireTransFields, so its record is created and sent.
                        Ei.ResultsFields = new ResultsFields(Ei)
                        {
                            ResultStatus = false,
                            ResultMessage = "This feature is no longer supported. Please contact Technical Support"
                        };
                        MessageBus.Send(new LogMessage { Text = "Schedule Payments attempted. Feature has been deprecated." });
                        break;
                    case "UpdateExpirationDate":
                        Ei.Customer.UpdateExpirationDate(Ei.Customer.CustomerRef, Ei.Customer.PaymentID);
                        break;
                    case "GiftAddValue":
                        Ei.GiftAddValue();
                        break;
                    case "GiftBalance":
                        Ei.GiftBalance();
                        break;
                    case "GiftRedeem":
                        Ei.GiftRedeem();
                        break;
                    case "GiftRedeemMax":
                        Ei.GiftRedeemMax();
                        break;
                    case "GiftVoid":
                        Ei.GiftVoid();
                        break;
                    case "ReportOpenBatchToFile":
                        Ei.ResultsFields.ResultStatus =
                            Ei.ReportsFields.ReportOpenBatchToFile(Ei.TransFields.fileName);
                        // When the report is not approved, the report data is copied into
                        // ResultMessage so the caller sees the reason there.
                        if (!Ei.IsApproved()) Ei.ResultsFields.ResultMessage = Ei.ReportsFields.ReportData;
                        break;
                    case "ReportTransactionsToFile":
                        Ei.ReportsFields.ReportTransactionsToFile(Ei.TransFields.fileName, Ei.TransFields.fromDate,
                            Ei.TransFields.toDate);
                        if (!Ei.IsApproved()) Ei.ResultsFields.ResultMessage = Ei.ReportsFields.ReportData;
                        break;
                    case "GetReport":
                        // GetReport is in requireTransFields, so a record normally exists already;
                        // this branch builds and begins one directly when it does not.
                        if (_tslClass == null)
                        {
                            _tslClass = new TSLClass(Ei);
                            _tslClass.BeginTransaction();
                        }
                        Ei.ResultsFields.ResultStatus = _tslClass.GetReport();
                        break;
                    case "DisplayText":
                        Ei.DisplayText(Ei.TransFields.text);
                        break;
                    case "ShowSignature":
                        Ei.TransFields.TransType = "ShowSignature";
                        Ei.Utilities.ShowSignature(Ei.TransFields.text);
                        // don't touch results fields. The interface uses the state of the signature display to control the buttons
                        break;
                    case "SaveSignatureAsBmp":
                        // The reduction is copied onto Ei.Utilities before the static save call,
                        // and the same step is repeated for each signature format.
                        Ei.Utilities.SignatureReduction = Ei.TransFields.signatureReduction;
                        Ei.ResultsFields.ResultStatus = Utilities.SaveSignatureAsBmp(Ei.TransFields.text, Ei.TransFields.fileName);
                        break;
                    case "SaveSignatureAsJpg":
                        Ei.Utilities.SignatureReduction = Ei.TransFields.signatureReduction;
                        Ei.ResultsFields.ResultStatus = Utilities.SaveSignatureAsJPG(Ei.TransFields.text, Ei.TransFields.fileName);
                        break;
                    case "SaveSignatureAsPcl":
                        Ei.Utilities.SignatureReduction = Ei.TransFields.signatureReduction;
                        Ei.ResultsFields.ResultStatus = Utilities.SaveSignatureAsPCL(Ei.TransFields.text, Ei.TransFields.fileName);
                        break;
                    case "ShowForm":
                        Ei.FormFields.PopulateFields(_doc.DocumentElement);
                        Ei.ResultsFields.ResultStatus = Ei.ShowForm();
                        break;
                    default:
                        // Unknown commands throw. The catch below shows an alert and rethrows, so
                        // no results XML is built and the integrator is not cleared on this path.
                        throw new Exception("Invalid Command: " + cmd);
                }
                if (_tslClass != null)
                {
                    // A record missing either id gets a new Guid, a short external id derived from
                    // it with ShortId, and a UTC start date. This ensures the record sent, and the
                    // UniqueTransID reported, always have an id.
                    if (_tslClass.TransactionId == Guid.Empty || string.IsNullOrWhiteSpace(_tslClass.ExternalTransactionId))
                    {
                        _tslClass.TransactionId = Guid.NewGuid();
                        _tslClass.ExternalTransactionId = _tslClass.TransactionId.ShortId();
                        _tslClass.InitialDate = DateTime.UtcNow;
                    }
                    _tslClass.SendData();
                }
                // The reference is cleared once the command has run, so it cannot leak into the
                // next request's fields.
                Ei.TransFields.UniqueTransRef = string.Empty;
                // Runs of two or more whitespace characters in BillingName collapse to one space;
                // "Ann  \t Lee" becomes "Ann Lee".
                Regex rx = new Regex(@"\s\s+");
                Ei.ResultsFields.BillingName = rx.Replace(Ei.ResultsFields.BillingName, " ");

            }
            catch (Exception e)
            {
                // The alert is shown and the exception rethrown, so the caller receives the
                // exception rather than an XML reply.
                MessageBus.Send(new ShowAlertMessage { Message = "Error. Perhaps multiple proxies running. " + e.Message });
                throw;
            }
            finally
            {
                MessageBus.Send(new CloseProgressWindow());
            }
            // This runs only after the finally block has closed the progress window.
            return getResultsFieldsAsXml();
        }

        /// <summary>
        /// Runs the updater for the configured user path after a request; any exception is logged
        /// and swallowed so it cannot reach the caller.
        /// </summary>
        internal void postExecution()
        {
            try
            {
                var updater = new Updater(Ei.ConfigFields.UserPath);

                updater.executeUpdater();

            }
            catch (Exception ex)
            {
                MessageBus.Send(new LogMessage { Text = string.Format("Exception in EiManager.postExecution : {0}", ex.Message) });
            }
        }

        /// <summary>
        /// Whitespace-only counts as blank: FirstNonBlank("  ", "A") gives "A". When both are
        /// blank, fallback is returned unchanged, which may itself be blank or null.
        /// </summary>
        internal static string FirstNonBlank(string preferred, string fallback) => string.IsNullOrWhiteSpace(preferred) ? fallback : preferred;

        /// <summary>Command names the listener tests before dispatching a request.</summary>
        public static class eStrCommand
        {
            /// <summary>
            /// Matches the "Setup" and "Stop" cases in query's switch exactly, including case.
            /// </summary>
            public const string Setup = "Setup";
            public const string Stop = "Stop";
        }
    }
}
