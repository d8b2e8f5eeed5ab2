/*
 * Reports payment transactions to a remote reporting API and reads transactions, tokens and
 * reports back from it. The constructor copies fields from the IEasyIntegrator and picks the base
 * URL and API key from its ReportingEndpoint, and every later request uses those two values.
 * BeginTransaction posts this object on a background thread to obtain TransactionId and
 * ExternalTransactionId, and SendData later posts the completed result the same way. Failed result
 * posts are appended to daily MissingTransactionResult files under one static lock.
 * SendMissingTransactionLogs re-posts all of them as a batch and deletes the files only on a fully
 * successful reply.
 */
using Messaging;
using Messaging.Messages;
using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Profile;
using System.Windows.Forms;
using Britetec.Utilities;
using ZalraVex.Interface;

using JavaScriptSerializer = System.Web.Script.Serialization.JavaScriptSerializer;

namespace HardwareLibrary
{
    /// <summary>
    /// Serialized whole with JavaScriptSerializer, which writes public readable properties, so the
    /// private BaseUrl and _apiKey stay out of the payload while the read-only software value is
    /// included.
    /// </summary>
    [DataContract]
    public class TSLClass : ITslClass
    {
        #region Class variables
        /// <summary>
        /// Source of every value this class copies; it is read again on each send, not only in the
        /// constructor.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;
        [DataMember]
        public CommunicationFields communicationFields { get; set; }
        [DataMember]
        public ITransFields transFields { get; set; }
        [DataMember]
        public IResultsFields resultsFields { get; set; }
        [DataMember]
        public IFSATransFields fsaTransFields { get; set; }
        [DataMember]
        public IsnDevice Device { get; set; }
        [DataMember]
        public String software
        {
            get { return "EIServer"; }
        }
        [DataMember]
        public string CID { get; set; }
        [DataMember]
        public string ComputerName { get; set; }
        [DataMember]
        public string DeviceName { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public Guid TransactionId { get; set; }
        [DataMember]
        public string ExternalTransactionId { get; set; }
        [DataMember]
        public DateTime InitialDate { get; set; }
        [DataMember]
        public string Processor { get; set; }
        [DataMember]
        public DateTime ComputerDateTime { get; set; }
        [DataMember]
        public DateTime TerminalDateTime { get; set; }
        [DataMember]
        public int ComputerTimeZoneOffset { get; set; }
        [DataMember]
        public string Route { get; set; }

        private string BaseUrl { get; set; }

        /// <summary>
        /// Static, so every instance shares it: appends, duplicate checks, and reads and deletes of
        /// the missing-result files never overlap across instances.
        /// </summary>
        private static readonly object _missingLogLock = new object();
        // The Localhostapi endpoint reaches a local reporting service; tests point it at their own port.
        public static string LocalhostApiUrl { get; set; } = "http://localhost:8811";

        /// <summary>
        /// Maps ReportingEndpoint to BaseUrl; Localhostapi takes LocalhostApiUrl as it stands at
        /// call time. An endpoint value matching no case leaves BaseUrl as it was, which is unset
        /// for a new instance.
        /// </summary>
        private void setBaseURL()
        {
            switch (_easyIntegrator.CommunicationFields.ReportingEndpoint)
            {
                case eReportingEndpoint.Production:
                    BaseUrl = "https://api.payments.example";
                    break;
                case eReportingEndpoint.Preview:
                    BaseUrl = "https://api-preview.payments.example";
                    break;
                case eReportingEndpoint.Localhostapi:
                    BaseUrl = LocalhostApiUrl;
                    break;
                case eReportingEndpoint.Dev:
                    BaseUrl = "https://api-dev.payments.example";
                    break;
                case eReportingEndpoint.Staging:
                    BaseUrl = "https://api-staging.payments.example";
                    break;
            }
        }
        /// <summary>
        /// Sent in the apikey header of every request, looked up per ReportingEndpoint by
        /// StaticMethods.getTSLApiKey.
        /// </summary>
        private string _apiKey { get; set; }
        private void setApiKey()
        {
            _apiKey = StaticMethods.getTSLApiKey(_easyIntegrator.CommunicationFields.ReportingEndpoint);
        }

        #endregion

        #region Constructor
        /// <summary>
        /// All steps share one try block, so a failure at any step is logged as Critical and leaves
        /// every later field unset, including BaseUrl and _apiKey.
        /// </summary>
        public TSLClass(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;

            try
            {
                ComputerName = Environment.MachineName;
                communicationFields = new CommunicationFields(easyIntegrator);
                var userName = easyIntegrator.CommunicationFields.UserName;
                // The user name is passed by reference to StaticMethods.Validatestring, and the
                // value it leaves behind is what gets stored.
                StaticMethods.Validatestring(ref userName, 10, false, true);
                communicationFields.UserName = userName;
                // The results are cloned, but receiptFields is then pointed at the integrator's
                // own instance.
                resultsFields = easyIntegrator.ResultsFields.safeClone(easyIntegrator);
                resultsFields.receiptFields = easyIntegrator.ResultsFields.receiptFields; ;
                CID = easyIntegrator.ConfigFields.ComputerId;
                Version = _easyIntegrator.Version;
                transFields = easyIntegrator.TransFields.safeClone(easyIntegrator);
                fsaTransFields = easyIntegrator.FsaTransFields.SafeClone(easyIntegrator);
                // DeviceName comes from the SelectedDevice attribute of the Pinpads element under
                // Devices in DocParams.
                var devicesElement = StaticMethods.GetElement(easyIntegrator.DocParams.DocumentElement,"Devices");
                var ppElement = StaticMethods.GetElement(devicesElement,"Pinpads");
                DeviceName = ppElement.GetAttribute("SelectedDevice");
                Processor = _easyIntegrator.ConfigFields.Processor;
                // Overrides the cloned value, so the config setting wins over whatever the
                // integrator's TransFields held.
                transFields.AllowPartialApprovals = _easyIntegrator.ConfigFields.AllowPartialApprovals;
                Device = new SnDevice();
                // Must follow the _easyIntegrator assignment, since both setters read its
                // ReportingEndpoint.
                setBaseURL();
                setApiKey();
            }
            catch (Exception e)
            {
                easyIntegrator.Log.log("Exception in TSLClass constructor : " + e.Message, Verbosity.Critical);
            }

        }

        #endregion

        #region TSL Communcations
        /// <summary>
        /// Send JSON to TSL
        /// </summary>
        /// <param name="dataToSend"></param>
        private void SendData(string dataToSend)
        {
            LogInfoMessage("------ Attempting to send Transaction to TSL ------ " + dataToSend);
            // The post runs on a background thread, so the caller returns at once, and an
            // unfinished send does not keep the process alive.
            var t = new Thread(() =>
            {
                // Every attempt, successful or not, is first appended to a Transactions.txt file
                // whose name is prefixed with the day's date.
                var systemTime = DateTime.Now.ToString("hh:mm:ss tt", CultureInfo.InvariantCulture);
                var systemDate = DateTime.Now.ToString("yyyy-M-dd");
                Log.AdhocLog(systemDate + "Transactions.txt", systemTime + " - " + dataToSend + Environment.NewLine);
                var writeTransactionToLog = false;
                try
                {
                    // Send data to TSL
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    // Single-result endpoint, unlike the batch endpoint used for retries.
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + "/TransactionResult");
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.Headers.Add("apikey", _apiKey);

                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        streamWriter.Write(dataToSend);
                        streamWriter.Flush();
                        streamWriter.Close();

                        // GetResponse throws a WebException for error status codes, so those reach
                        // the catch block; this check sees only non-OK codes that do not throw.
                        var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                        if (httpResponse.StatusCode != HttpStatusCode.OK)
                        {
                            LogInfoMessage("------ Transaction failed to send to TSL - Writing to Missing Transaction file. ------ Error: " + httpResponse.StatusCode.ToString());
                            writeTransactionToLog = true;
                        }

                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var responseData = streamReader.ReadToEnd();
                            var tslResult = new JavaScriptSerializer().Deserialize<TransactionResultResponse>(responseData);
                            // A reply counts as delivered only when Success is true and it carries
                            // a non-blank result Id; a null Result also fails through the
                            // null-conditional.
                            if (!tslResult.Success || string.IsNullOrWhiteSpace(tslResult.Result?.Id))
                            {
                                LogInfoMessage("------ Transaction failed to send to TSL - Writing to Missing Transaction file. ------ Error: " + httpResponse.StatusCode.ToString());
                                writeTransactionToLog = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including a failed deserialize or a null reply object, marks
                    // the payload for the missing file.
                    LogInfoMessage("------ Transaction failed to send to TSL - Writing to Missing Transaction file. ------");
                    writeTransactionToLog = true;
                    MessageBus.Send(new LogMessage() { Text = "Exception in TSLClass.sendData : " + e.Message });
                }
                finally
                {
                    // The check and the append sit under the shared lock, so two failed sends of
                    // the same payload cannot both pass the duplicate check and write it twice.
                    if (writeTransactionToLog)
                    {
                        lock (_missingLogLock)
                        {
                            // Compares against stored lines with their time prefix stripped, so an
                            // identical payload already waiting is not added again.
                            var dataExists = CheckTransactioninLog(dataToSend);

                            if (!dataExists)
                            {
                                Log.AdhocLog(systemDate + "MissingTransactionResult.txt", systemTime + " - " + dataToSend + Environment.NewLine);
                            }
                        }
                    }

                    // Runs after every send, successful or not, so a payload just stored is
                    // retried at once in the batch, and older failures get another try whenever a
                    // new transaction goes out.
                    SendMissingTransactionLogs();
                }
            })
            { IsBackground = true };

            t.Start();
        }

        /// <summary>
        /// This method will find any missing transactions we have on file and then attempt to upload it again.
        /// </summary>
        internal void SendMissingTransactionLogs()
        {
         
            // Holds the shared lock across the read, post and delete, so no failed send can append
            // a line between reading the files and deleting them.
            lock (_missingLogLock)
            {
            var missingTransactionLogs = Log.GetMissingTransactionLogs("MissingTransactionResult.txt");
            // Nothing on file means no request is made.
            if (!missingTransactionLogs.Any()) return;
            var payload = new List<string>();

            try
            {
                // Lines were written as time + " - " + json; the time uses "hh:mm:ss tt" in the
                // invariant culture, 11 characters such as "03:07:45 PM", so with the 3-character
                // separator the JSON starts at index 14.
                foreach (var log in missingTransactionLogs)
                {
                    //Strip the datetime off and send the json data.
                    payload.AddRange(File.ReadAllLines(log).Select(l => l.Substring(14)));
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + "/TransactionResults");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                httpWebRequest.Headers.Add("apikey", _apiKey);
                //Build up the list of transactions.

                var requestBody = $"{"{"}\"TransactionResults\" : [{string.Join(",", payload)}]{"}"}";
                // The body wraps the stored payloads, comma-joined, in a TransactionResults array,
                // so each stored line must be one complete JSON object; payloads A and B give
                // {"TransactionResults" : [A,B]}.
                LogInfoMessage("------ Attempting to send Missing Transactions to TSL ------ " + requestBody);
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(requestBody);
                    streamWriter.Flush();
                    streamWriter.Close();

                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                    if (httpResponse.StatusCode != HttpStatusCode.OK)
                    {
                        MessageBus.Send(new LogMessage() { Text = $"Unable to send missing transactions to TSL - HttpStatusCode {httpResponse.StatusCode}." });
                    }

                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {

                        var responseData = streamReader.ReadToEnd();
                        var tslResult = new JavaScriptSerializer().Deserialize<MissingTransactionsResponse>(responseData);
                        // Files are deleted only when Success, Result and a body StatusCode of 200
                        // all hold; any other reply keeps every file, and the whole set is sent
                        // again next time.
                        if (tslResult.Success && tslResult.Result && tslResult.StatusCode == (int)HttpStatusCode.OK)
                        {
                            foreach (var log in missingTransactionLogs)
                                System.IO.File.Delete(log);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures here are only logged; the files stay as they are.
                MessageBus.Send(new LogMessage() { Text = $"Exception in TSLClass.SendMissingTransactionLogs - {e}" });
            }
            }
                              
        }

        /// <summary>
        /// Send a completed transaction
        /// </summary>
        public void SendData()
        {
            // Re-clones the results at send time, so values set on the integrator after
            // construction are what gets sent.
            resultsFields = _easyIntegrator.ResultsFields.safeClone(_easyIntegrator);
            // Collapses each run of two or more whitespace characters in BillingName to one space,
            // e.g. "A   B" becomes "A B".
            var rx = new Regex(@"\s\s+");
            resultsFields.BillingName = rx.Replace(resultsFields.BillingName, @" ");
            Route = resultsFields.Route;
            // DateTime.MinValue marks an unset time, which is replaced by the current UTC time.
            ComputerDateTime = resultsFields.ComputerDateTime == DateTime.MinValue ? DateTime.UtcNow : resultsFields.ComputerDateTime;
            // A zero offset is treated as unset and filled from the local zone at
            // ComputerDateTime, in whole hours only: a zone at UTC+05:30 yields 5.
            ComputerTimeZoneOffset = resultsFields.ComputerTimeZoneOffset == 0 ? TimeZoneInfo.Local.GetUtcOffset(ComputerDateTime).Hours : resultsFields.ComputerTimeZoneOffset;
            TerminalDateTime = resultsFields.TerminalDateTime == DateTime.MinValue ? DateTime.UtcNow : resultsFields.TerminalDateTime;
            resultsFields.receiptFields = _easyIntegrator.ResultsFields.receiptFields;
            // receiptFields and DuplicateTransaction are taken straight from the integrator after
            // the clone.
            resultsFields.DuplicateTransaction = _easyIntegrator.ResultsFields.DuplicateTransaction;
            transFields = _easyIntegrator.TransFields.safeClone(_easyIntegrator);
            // Any value other than an empty string is copied, so a null serial number, or a null
            // SerialNumberDeviceInfo, sets Device.SerialNumber to null.
            if(_easyIntegrator?.SerialNumberDeviceInfo?.SerialNumber != "") Device.SerialNumber = _easyIntegrator.SerialNumberDeviceInfo?.SerialNumber;
            // For CreditAddTip the result carries the original transaction's reference instead of
            // the id from BeginTransaction.
            if (_easyIntegrator.TransFields.TransType ==  "CreditAddTip") ExternalTransactionId = _easyIntegrator.TransFields.OriginalUniqueTransRef;
            // Length checks run after BillingName and the dates are set, just before the whole
            // object is serialized.
            resultsFields.ValidateLength();
            var jsonFormat = new JavaScriptSerializer().Serialize(this);
            SendData(jsonFormat);
        }

        /// <summary>
        /// Sends one recovered result synchronously on the caller's thread to the batch endpoint.
        /// Unlike SendData, it writes nothing to Transactions.txt and does not retry stored
        /// failures.
        /// </summary>
        public void SendRecoveredTransaction()
        {
            resultsFields = _easyIntegrator.ResultsFields.safeClone(_easyIntegrator);

            Route = resultsFields.Route;
            ComputerDateTime = resultsFields.ComputerDateTime == DateTime.MinValue ? DateTime.UtcNow : resultsFields.ComputerDateTime;
            ComputerTimeZoneOffset = resultsFields.ComputerTimeZoneOffset == 0 ? TimeZoneInfo.Local.GetUtcOffset(ComputerDateTime).Hours : resultsFields.ComputerTimeZoneOffset;
            TerminalDateTime = resultsFields.TerminalDateTime == DateTime.MinValue ? DateTime.UtcNow : resultsFields.TerminalDateTime;
            resultsFields.receiptFields = _easyIntegrator.ResultsFields.receiptFields;
            // The signature is cleared before sending.
            resultsFields.Signature = string.Empty;
            InitialDate = DateTime.UtcNow;

            // A new id is made only when none is set, so a recovered result keeps an id it already
            // has.
            if (TransactionId == Guid.Empty) TransactionId = Guid.NewGuid();

            var jsonFormat = new JavaScriptSerializer().Serialize(this);

            // Only this wrapper goes over the wire. The unwrapped jsonFormat is what gets stored
            // on failure, so SendMissingTransactionLogs can wrap it again together with the
            // others.
            var data = "{\"TransactionResults\" : [" + jsonFormat + "]}";
            var systemDate = DateTime.Now.ToString("yyyy-M-dd");
            var systemTime = DateTime.Now.ToString("hh:mm:ss tt", CultureInfo.InvariantCulture);
            var writeToTransactionLog = false;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + "/TransactionResults");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                httpWebRequest.Headers.Add("apikey", _apiKey);

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(data);
                    streamWriter.Flush();
                    streamWriter.Close();

                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                    if (httpResponse.StatusCode != HttpStatusCode.OK)
                    {
                        MessageBus.Send(new LogMessage() { Text = $"Unable to send recovered transactions to TSL - HttpStatusCode {httpResponse.StatusCode}." });
                        writeToTransactionLog = true;
                    }

                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {

                        var responseData = streamReader.ReadToEnd();
                        var tslResult = new JavaScriptSerializer().Deserialize<MissingTransactionsResponse>(responseData);
                        // Any reply short of Success, Result true and body StatusCode 200 stores
                        // the payload.
                        if (!tslResult.Success || !tslResult.Result || !(tslResult.StatusCode == (int)HttpStatusCode.OK))
                        {
                            writeToTransactionLog = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage() { Text = $"Exception in TSLClass.SendRecoveredTransaction - {e}" });
                writeToTransactionLog = true;
            }
            finally
            {
                if (writeToTransactionLog)
                {
                    lock (_missingLogLock)
                    {
                        // Same duplicate check as SendData, under the shared lock.
                        var duplicateData = CheckTransactioninLog(jsonFormat);

                        if (!duplicateData)
                        {
                            Log.AdhocLog(systemDate + "MissingTransactionResult.txt", systemTime + " - " + jsonFormat + Environment.NewLine);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method will check if there are any duplicates in the missing transactions logs.
        /// </summary>
        /// <param name="data"></param>
        private bool CheckTransactioninLog(string data)
        {
            // Reads every missing-result file in full on each call. The match is exact string
            // equality against each stored payload; no files or no match returns false.
            var missingTransactionLogs = Log.GetMissingTransactionLogs("MissingTransactionResult.txt");
            if (!missingTransactionLogs.Any()) return false;
            var missingTransactions = new List<string>();

            foreach (var log in missingTransactionLogs)
            {
                //Strip the datetime off.
                missingTransactions.AddRange(File.ReadAllLines(log).Select(l => l.Substring(14)));
            }

            foreach (var s in missingTransactions)
            {
                if (data.Equals(s))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Begin a transaction in TSL
        /// </summary>
        public void BeginTransaction()
        {
            // Runs on a background thread, so TransactionId, ExternalTransactionId and InitialDate
            // are filled in some time after this returns; code that reads them right away may
            // still see earlier values.
            var t = new Thread(() =>
            {
                // CID is refreshed from config before this object is serialized as the request
                // body.
                CID = _easyIntegrator.ConfigFields.ComputerId;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + "/Transaction/Begin");
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.Headers.Add("apikey", _apiKey);
                    var jsonFormat = new JavaScriptSerializer().Serialize(this);
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        streamWriter.Write(jsonFormat);
                        streamWriter.Flush();
                        streamWriter.Close();
                        var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        if (httpResponse.StatusCode != HttpStatusCode.OK)
                        {
                            MessageBus.Send(new LogMessage() { Text = $"Unable to send missing transactions to TSL - HttpStatusCode {httpResponse.StatusCode}." });
                        }

                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var responseData = streamReader.ReadToEnd();
                            var transactionInfo = new JavaScriptSerializer().Deserialize<InitialTransactionResponse>(responseData);
                            // When the body reports failure, local values replace the server's: a
                            // new Guid, its first 10 hex digits as ExternalTransactionId, and the
                            // current UTC time. This writes into Result, so a reply with a null
                            // Result throws and ends in the catch block, which builds the same
                            // local values.
                            if (!transactionInfo.Success || !(transactionInfo.StatusCode == (int)HttpStatusCode.OK))
                            {
                                MessageBus.Send(new LogMessage() { Text = "TSL ERROR - Could not get TransactionId. Creating local values for transaction results." });
                                transactionInfo.Result.TransactionId = Guid.NewGuid();
                                transactionInfo.Result.ExternalTransactionId = transactionInfo.Result.TransactionId.ToString("N").Substring(0, 10);
                                transactionInfo.Result.InitialDate = DateTime.UtcNow;
                            }
                            TransactionId = transactionInfo.Result.TransactionId;
                            ExternalTransactionId = transactionInfo.Result.ExternalTransactionId;
                            // The device, when present, gets the external id as its unique
                            // transaction id; the catch path below does not do this.
                            if (_easyIntegrator.TheDevice != null) _easyIntegrator.TheDevice.UniqueTransId = this.ExternalTransactionId;
                            InitialDate = transactionInfo.Result.InitialDate;
                        }
                    }
                    MessageBus.Send(new LogMessage() { Text = $"TransactionID: {MaskedTransactionId()} - Transaction started." });
                    // LogTransactionComplete unsubscribes after the first completion, and
                    // UnRegisterSubscriptions drops the subscription without waiting for one.
                    MessageBus.Receive<TransactionComplete>(this, _ => LogTransactionComplete());
                }
                catch (Exception e)
                {
                    MessageBus.Send(new LogMessage() { Text = "Exception in TSLClass.BeginTransaction - " + e.Message });
                    TransactionId = Guid.NewGuid();
                    // A Guid printed in "N" format is 32 hex digits with no dashes, and the first
                    // 10 of them become ExternalTransactionId.
                    this.ExternalTransactionId = TransactionId.ToString("N").Substring(0, 10);
                    InitialDate = DateTime.UtcNow;
                }
            })
            { IsBackground = true };
            t.Start();
        }
        /// <summary>
        /// Each subscription logs at most one completion, because it unregisters itself here.
        /// </summary>
        private void LogTransactionComplete()
        {
            MessageBus.Send(new LogMessage() { Text = $"TransactionID: {MaskedTransactionId()} - Transaction completed." });
            MessageBus.UnRegister<TransactionComplete>(this);
        }
        private  void LogInfoMessage(string message)
        {
            MessageBus.Send(new LogMessage() { Text = $"{message}" });
        }
        /// <summary>
        /// Lets an owner drop the TransactionComplete subscription when no completion will arrive.
        /// </summary>
        public void UnRegisterSubscriptions()
        {
            MessageBus.UnRegister<TransactionComplete>(this);
        }   
        /// <summary>
        /// The Guid's default text form is 36 characters; the last 8 are kept behind 28 asterisks,
        /// so the masked value has the same length.
        /// </summary>
        private string MaskedTransactionId()
        {
            var transactionId = TransactionId.ToString();
            return $"****************************{transactionId.Substring(transactionId.Length - 8)}";
        }
        /// <summary>
        /// Returns the token info for uniqueTransRef, or null when the reply is unsuccessful or any
        /// exception occurs; errors are only logged.
        /// </summary>
        public TransactionTokenInfo GetTransactionToken(IEasyIntegrator ei, string uniqueTransRef)
        {
            TransactionTokenInfo resp = null;
            try
            {
                using (var client = GetClient(BaseUrl))
                {
                    var tokenResult = client.Get<TransactionTokenResult>("/Transaction/EiServer/Token/" + uniqueTransRef);
                    if (tokenResult.Success)
                    {
                        resp = tokenResult.Result;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage() { Text = e.Message });
            }

            return resp;
        }

        /// <summary>
        /// Fetches a named report for this location into ReportsFields.ReportData. It returns true
        /// only when the reply body cannot be read as a WebResult; a body that parses as one is
        /// treated as an error.
        /// </summary>
        public bool GetReport()
        {
            if (string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.ReportName))
            {
                _easyIntegrator.ResultsFields.ResultMessage = "Please specify report name.";
                return false;
            }
           
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var locationId = _easyIntegrator.GetLocationId(false);
            // No location id means no request, and nothing is written to ResultMessage.
            if (string.IsNullOrEmpty(locationId)) return false;
            try
            {
                var reportUrl = "";
                // Only Localhostapi goes through BaseUrl. An endpoint matching no case leaves
                // reportUrl empty, so WebRequest.Create throws and the method returns false.
                switch (_easyIntegrator.CommunicationFields.ReportingEndpoint)
                {
                    case eReportingEndpoint.Production:
                        reportUrl = "https://api.payments.example/Locations/" + locationId + "/Reports/" + _easyIntegrator.TransFields.ReportName;
                        break;
                    case eReportingEndpoint.Preview:
                        reportUrl = "https://api-preview.payments.example/Locations/" + locationId + "/Reports/" + _easyIntegrator.TransFields.ReportName;
                        break;
                    case eReportingEndpoint.Localhostapi:
                        reportUrl = BaseUrl + "/Locations/" + locationId + "/Reports/" + _easyIntegrator.TransFields.ReportName;
                        break;
                    case eReportingEndpoint.Dev:
                        reportUrl = "https://api-dev.payments.example/Locations/" + locationId + "/Reports/" + _easyIntegrator.TransFields.ReportName;
                        break;
                    case eReportingEndpoint.Staging:
                        reportUrl = "https://api-staging.payments.example/Locations/" + locationId + "/Reports/" + _easyIntegrator.TransFields.ReportName;
                        break;
                }

                // A missing Format defaults to Text and is written back to the integrator's
                // TransFields.
                if (string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.Format)) _easyIntegrator.TransFields.Format = "Text";

                // A date range is sent only when both dates are non-blank, both parse in the
                // current culture, and the start is strictly before the end; otherwise the query
                // carries only the format.
                if (!string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.fromDate) && !string.IsNullOrWhiteSpace(_easyIntegrator.TransFields.toDate)
                    && DateTime.TryParse(_easyIntegrator.TransFields.fromDate, out var StartDate) && DateTime.TryParse(_easyIntegrator.TransFields.toDate, out var EndDate) && StartDate < EndDate)
                {
                    // The offset goes out as whole hours with the sign dropped: a local zone at
                    // UTC-05:00 sends 5, the same as UTC+05:00.
                    var TimeZoneOffset = Math.Abs(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).Hours);
                    reportUrl = $"{reportUrl}?startDate={HttpUtility.UrlEncode(_easyIntegrator.TransFields.fromDate)}&endDate={HttpUtility.UrlEncode(_easyIntegrator.TransFields.toDate)}&format={_easyIntegrator.TransFields.Format}&TimeZoneOffset={TimeZoneOffset}";
                }
                else
                    reportUrl = reportUrl + "?format=" + _easyIntegrator.TransFields.Format;

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(reportUrl);
                httpWebRequest.ContentType = "text";
                httpWebRequest.Method = "GET";
                httpWebRequest.Headers.Add("apikey", _apiKey);

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    MessageBus.Send(new LogMessage() { Text = $"Unable to get report from TSL - HttpStatusCode {httpResponse.StatusCode}." });
                    return false;
                }

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var responseData = streamReader.ReadToEnd();

                    try
                    {
                        // Errors are detected by shape: if the body deserializes as a WebResult,
                        // Error.Message plus "-TSL" goes to ResultMessage and the method falls
                        // through to return false.
                        var tslResult = JsonSerializer.DeserializeFromString <WebResult>(responseData);
                        _easyIntegrator.ResultsFields.ResultMessage = tslResult.Error.Message + "-TSL";
                    } catch(Exception)
                    {
                        _easyIntegrator.ReportsFields.ReportData = responseData;
                        return true;
                    }


                    
                }
            } catch(Exception e)
            {
                MessageBus.Send(new LogMessage() { Text = $"Exception in TSLClass.GetReport - {e.Message}" });
                return false;
            }

            return false;

        }

        /// <summary>
        /// Looks up the transaction result for transRef; returns null on an unsuccessful reply or
        /// any exception.
        /// </summary>
        public TransactionDetails GetTransaction(String transRef)
        {
            TransactionDetails resp = null;
            try
            {
                using (var client = GetClient(BaseUrl))
                {
                    var getTransactionResult = client.Get<TransactionDetailResult>("/Transaction/EiServer/TransactionResult/" + transRef);

                    if (getTransactionResult.Success)
                    {
                        resp = getTransactionResult.Result;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage() { Text = e.Message });
            }

            return resp;
        }

        /// <summary>
        /// Same as GetTransaction, but keyed by the transaction result id.
        /// </summary>
        public TransactionDetails GetTransactionByTransactionResultId(string transResultId)
        {
            TransactionDetails resp = null;
            try
            {
                using (var client = GetClient(BaseUrl))
                {
                    var getTransactionResult = client.Get<TransactionDetailResult>("/Transaction/ResultId/" + transResultId);

                    if (getTransactionResult.Success)
                    {
                        resp = getTransactionResult.Result;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage() { Text = e.Message });
            }

            return resp;
        }

        /// <summary>
        /// Every ServiceStack client carries the apikey header; callers dispose it with using.
        /// </summary>
        private JsonServiceClient GetClient(string url)
        {
            var client = new JsonServiceClient(url);
            client.Headers.Add("apikey", _apiKey);
            return client;
        }

        #endregion
    }

    /// <summary>
    /// The error shape GetReport tries first; a body that parses as this counts as a failure.
    /// </summary>
    public class WebError
    {
        public string Message { get; set; }
    }

    public class WebResult
    {
        public bool Success { get; set; }

        public WebError Error { get; set; }
    }

    /// <summary>
    /// Reply to Transaction/Begin; BeginTransaction's fallback writes into its Result.
    /// </summary>
    public class InitialTransactionResponse : HttpResult
    {
        public InitialTransactionResult Result { get; set; }

        public class InitialTransactionResult
        {
            public Guid TransactionId { get; set; }
            public string ExternalTransactionId { get; set; }
            public DateTime InitialDate { get; set; }
        }
    }

    /// <summary>
    /// Reply to the single-result post; a non-blank Result.Id is what SendData treats as delivery.
    /// </summary>
    public class TransactionResultResponse : HttpResult
    {
        public TransactionResultResult Result { get; set; }
        public class TransactionResultResult
        {
            public string Id { get; set; }
        }
    }

    /// <summary>
    /// Reply to the batch post; Result must be true together with Success and a StatusCode of 200.
    /// </summary>
    public class MissingTransactionsResponse : HttpResult
    {
        public bool Result { get; set; }
    }
    /// <summary>
    /// Common envelope. StatusCode here is a value in the body, checked apart from the HTTP status.
    /// </summary>
    public class HttpResult
    {
        public bool Success { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }
        public Object Error { get; set; }
    }

    public class TransactionTokenRequest
    {
        public string TransactionId { get; set; }
    }
    public class TransactionTokenResult : HttpResult
    {
        public TransactionTokenInfo Result { get; set; }
    }

    public class TransactionDetailResult : HttpResult
    {
        public TransactionDetails Result { get; set; }
    }

    /// <summary>
    /// Adds reference, expiry, creation date and card type to the inherited TransactionId.
    /// </summary>
    public class TransactionTokenInfo : TransactionTokenRequest
    {
        public string UniqueTransRef { get; set; }
        public string AccountExpiryDate { get; set; }
        public DateTime CreationDate { get; set; }
        public string AccountCardType { get; set; }
    }
}
