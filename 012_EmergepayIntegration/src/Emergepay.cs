/*
 * Sends card payments, refunds, authorizations, voids, card tokenizations and token sharing to a
 * payment gateway's virtual terminal API, reading every input from the injected integrator's
 * TransFields and ConfigFields. RunTransaction is the entry point: it picks the endpoint URL,
 * fills in a transaction reference, trims fields in ValidateFields, builds a dynamic JSON body
 * with BuildRequest and its helpers, and sends it with ProcessTransaction. Failures come back as
 * EmergepayPaymentResponse objects with ResultStatus false rather than as exceptions. The
 * reference counter and the token retry counter are static, so every instance in the process
 * shares them.
 */
using ZalraVex.Interface;
using RentaLia.Interfaces;
using EmergepayIntegration.Interfaces;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace EmergepayIntegration
{
    /// <summary>
    /// Holds no HTTP state between calls; each request opens and disposes its own HttpClient.
    /// </summary>
    public class Emergepay : IEmergepay
    {
        /// <summary>
        /// Last generated transaction reference. RunTransaction increments it when a request has no
        /// reference and decrements it on failure, so the next request reuses the same number.
        /// </summary>
        protected static int _transRef = 0;
        /// <summary>
        /// Counts consecutive "card token does not exist" retries across all instances;
        /// RunTransaction resets it on success or after the third retry.
        /// </summary>
        private static int _tokenTransactionRetryCount = 0;
        /// <summary>
        /// Sent as the origin field of every request body.
        /// </summary>
        private const string ORIGIN = "EIServer";

        /// <summary>
        /// Base URLs chosen by SetBaseUrl; the organisation id and a transaction path are appended
        /// in GetTransactionUrl.
        /// </summary>
        private const string DEV_ENDPOINT_URL = "https://dev-api.payments.example/virtualterminal/v1/orgs";
        private const string STAGING_ENDPOINT_URL = "https://api.emergepay-sandbox.mivono.com/virtualterminal/v1/orgs";
        private const string PROD_ENDPOINT_URL = "https://api.emergepay.mivono.com/virtualterminal/v1/orgs";
        // The Localhostapi endpoint reaches a local gateway; tests point it at their own 127.0.0.1 port.
        public static string LocalEndpointUrl { get; set; } = "http://127.0.0.1:8812/virtualterminal/v1/orgs";

        /// <summary>
        /// Oid and AuthToken are copied from the config once here, so later config changes are not
        /// seen unless the properties are set again. The TSL lookup comes from the container when
        /// none is passed.
        /// </summary>
        public Emergepay(IEasyIntegrator easyIntegrator, ITslClass tslClass = null)
        {
            _easyIntegrator = easyIntegrator;
            TslClass = tslClass ?? IOC.Kernel.Container.GetInstance<ITslClass>();
            Oid = easyIntegrator.ConfigFields.EmergepayOid;
            AuthToken = easyIntegrator.ConfigFields.EmergepayAuthToken;
            SetBaseUrl();
        }

        public string Oid { get; set; }
        public string AuthToken { get; set; }
        private IEasyIntegrator _easyIntegrator { get; }
        private ITslClass TslClass { get; }

        /// <summary>
        /// Set only by SetBaseUrl.
        /// </summary>
        private string EndPointUrl { get; set; }

        private void SetBaseUrl()
        {


            // Both production settings share one URL, and so do both development settings. A value
            // not listed here leaves EndPointUrl as it was, which is null when the object has only
            // just been constructed.
            switch (_easyIntegrator.CommunicationFields.ReportingEndpoint)
            {
                case eReportingEndpoint.ProductionConservative:
                case eReportingEndpoint.ProductionAggressive:
                    EndPointUrl = PROD_ENDPOINT_URL;
                    break;

                case eReportingEndpoint.DevelopmentConservative:
                case eReportingEndpoint.DevelopmentAggressive:
                    EndPointUrl = DEV_ENDPOINT_URL;
                    break;

                case eReportingEndpoint.SoftwareTest:
                    EndPointUrl = STAGING_ENDPOINT_URL;
                    break;

                case eReportingEndpoint.Localhostapi:
                    EndPointUrl = LocalEndpointUrl;
                    break;
            }
        }

        /// <summary>
        /// Only the outer call produces the result; a retry below replaces it with the result of a
        /// nested call.
        /// </summary>
        public async Task<IEmergepayPaymentResponse> RunTransaction()
        {
            var transType = _easyIntegrator.TransFields.TransType;
            var url = GetTransactionUrl();
            if (string.IsNullOrEmpty(url))
            {
                // Unknown transaction types fail here before any reference number is used up.
                return TransactionFailedResponse("Invalid Transaction Type");
            }

            // Records whether this call used up a number from _transRef, so only that call gives
            // it back on failure.
            var transRefIncremented = false;
            //if the request does not have a transaction reference, generate one and hold it if it fails, increment anytime the reference is generated
            //Transaction ref is not used in token sharing
            if (!transType.Equals("TokenSharing") && string.IsNullOrEmpty(_easyIntegrator.TransFields.TransactionReference))
            {
                _transRef++;
                transRefIncremented = true;
                // The reference stays in TransFields after a failure. A retry of this method
                // therefore sees a non-empty reference and does not generate another number.
                _easyIntegrator.TransFields.TransactionReference = _transRef.ToString();
            }

            // Must run after the reference is assigned so that a generated short reference such as
            // "7" is padded too.
            ValidateFields();
            dynamic contents = BuildRequest();
            if (contents == null)
            {
                // Returns the number taken above, so the counter stays where it was before this
                // call.
                if (transRefIncremented) { _transRef--; }
                return TransactionFailedResponse("Invalid Transaction Type");
            }

            string serializeContents = JsonConvert.SerializeObject(contents);
            var httpMethod = HttpMethod.Put;
            // Token sharing is sent as POST; every other type is sent as PUT.
            if (_easyIntegrator.TransFields.TransType.Equals("TokenSharing")) { httpMethod = HttpMethod.Post; }
            // The returned task is read through .Result below, which waits for the HTTP exchange
            // to finish.
            var result = ProcessTransaction(serializeContents, url, httpMethod);

            // A successful token share stores the gateway's unique transaction id as
            // UniqueTransRef for later tokenized transactions.
            if (transType.Equals("TokenSharing") && result.Result.ResultStatus) _easyIntegrator.TransFields.UniqueTransRef = result.Result.UniqueTransId;
            if (!result.Result.ResultStatus)
            {
                if (transRefIncremented) _transRef--;
                // Matches the message ProcessTransaction builds from userMessage and the keys of
                // errors.accountData, for example "The request is invalid. - [ cardNumber ]".
                if (transType.Equals("CreditSaveCard") && result.Result.ResultMessage.Contains("The request is invalid.") && result.Result.ResultMessage.Contains("cardNumber"))
                {
                    MessageBus.Send(new ShowAlertMessage
                    {
                        Message = "Invalid card data entered. Please try again."
                    });
                    _easyIntegrator.Log.log("Invalid Card data entered. " + result.Result.ResultMessage, Verbosity.Error);
                }
                else if ((transType.Equals("TokenSharing") || IsTokenizedTransaction()) && result.Result.ResultMessage.ToLower().Contains("card token does not exist"))
                {
                    // Retries at most three times, each after a 3 second pause, so a token that
                    // never appears costs about 9 seconds before the fourth failure is returned
                    // and the counter is reset.
                    if (_tokenTransactionRetryCount >= 3)
                    {
                        _tokenTransactionRetryCount = 0;
                    }
                    else
                    {
                        _tokenTransactionRetryCount++;
                        Thread.Sleep(3000);
                        // The nested call gets a new externalTransactionId from BuildRequest but
                        // keeps the same transaction reference.
                        return await RunTransaction();
                    }
                }
            }
            else { _tokenTransactionRetryCount = 0; }

            return result.Result;
        }

        protected string GetTransactionUrl()
        {
            // Called on every lookup so that a change to ReportingEndpoint or LocalEndpointUrl
            // since construction is picked up.
            SetBaseUrl();

            // Maps each supported type to its path under the organisation id; any other type,
            // CreditForce among them, yields null.
            var transactionEndpoint =
                _easyIntegrator.TransFields.TransType switch
                {
                    "CreditSale" => EndPointUrl + "/" + Oid + "/transactions/sale",
                    "TokenizedCreditSale" => EndPointUrl + "/" + Oid + "/transactions/tokenizedPayment",
                    "CreditReturn" => EndPointUrl + "/" + Oid + "/transactions/refund",
                    "TokenizedCreditReturn" => EndPointUrl + "/" + Oid + "/transactions/tokenizedRefund",
                    "CreditAuth" => EndPointUrl + "/" + Oid + "/transactions/authorization",
                    "TokenizedCreditAuth" => EndPointUrl + "/" + Oid + "/transactions/tokenizedAuth",
                    "TokenizedCreditForce" => EndPointUrl + "/" + Oid + "/transactions/tokenizedForce",
                    "Void" => EndPointUrl + "/" + Oid + "/transactions/void",
                    "TokenSharing" => EndPointUrl + "/" + Oid + "/transactions/tokenSharing",
                    "CreditSaveCard" => EndPointUrl + "/" + Oid + "/transactions/tokenize",
                    _ => null,
                };

            return transactionEndpoint;
        }

        /// <summary>
        /// Changes TransFields in place, so the trimmed values stay after the request is sent.
        /// </summary>
        protected void ValidateFields()
        {
            var transFields = _easyIntegrator.TransFields;

            // Names longer than 75 characters are cut to their first 75; null stays null.
            transFields.BillingName = transFields.BillingName?.Length > 75 ? transFields.BillingName?.Substring(0, 75) : transFields.BillingName;
            // References of one or two characters get two leading spaces, so "7" becomes "  7" and
            // "12" becomes "  12". Longer references are cut to 65 characters.
            if (!string.IsNullOrEmpty(transFields.TransactionReference) && transFields.TransactionReference.Length < 3)
                transFields.TransactionReference = "  " + transFields.TransactionReference;
            else transFields.TransactionReference = transFields.TransactionReference?.Length > 65 ? transFields.TransactionReference?.Substring(0, 65) : transFields.TransactionReference;
            transFields.Cashier = transFields.Cashier?.Length > 150 ? transFields.Cashier?.Substring(0, 150) : transFields.Cashier;
            // A token given as "EP_abc123" is sent as "abc123".
            transFields.UniqueTransRef = SanitizeEPToken(transFields.UniqueTransRef);
        }

        /// <summary>
        /// Returns an ExpandoObject for token sharing, a TokenizeCardRequest for saving a card, a
        /// TransactionRequest for voids and payment types, or null for any other type.
        /// </summary>
        public dynamic BuildRequest()
        {
            var transFields = _easyIntegrator.TransFields;
            dynamic txnData = new System.Dynamic.ExpandoObject();
            // A new GUID is made on each call, so every retry is sent with a different external
            // id.
            txnData.externalTransactionId = Guid.NewGuid().ToString();
            if (!string.IsNullOrEmpty(_easyIntegrator.TransFields.Cashier))
                txnData.cashierId = transFields.Cashier;
            txnData.origin = ORIGIN;

            // Voids return before billing data and the transaction reference are added, so their
            // body holds only the id, cashier, origin and uniqueTransId.
            if (transFields.TransType.Equals("Void"))
            {
                return BuildVoidRequest(txnData);
            }

            // Billing fields are added before the type switch, so every body built below already
            // contains them when they apply.
            if(ShouldAddBillingData()) 
            { 
                AddBillingData(ref txnData);
            }

            if (!string.IsNullOrEmpty(transFields.TransactionReference))
                txnData.transactionReference = transFields.TransactionReference;

            switch (transFields.TransType)
            {
                case "CreditSaveCard":
                    return BuildCreditSaveRequest(txnData);
                case "TokenSharing":
                    return BuildTokenSharingRequest(txnData);
                case "CreditSale":
                case "CreditReturn":
                case "CreditAuth":
                case "TokenizedCreditSale":
                case "TokenizedCreditReturn":
                case "TokenizedCreditForce":
                case "TokenizedCreditAuth":
                    return BuildTransactionRequest(txnData);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The token-sharing body is sent unwrapped, while the other builders wrap it in
        /// accountData or transactionData.
        /// </summary>
        private dynamic BuildTokenSharingRequest(dynamic txnData)
        {
            var transFields = _easyIntegrator.TransFields;

            if (!string.IsNullOrEmpty(transFields.UniqueTransRef))
                txnData.token = transFields.UniqueTransRef;//reference ID

            if (!string.IsNullOrEmpty(transFields.AccountExpirationDate))
                txnData.cardExpirationDate = transFields.AccountExpirationDate.Insert(2, "-");
            if (!string.IsNullOrEmpty(transFields.AccountCardType))
                txnData.cardBrand = transFields.AccountCardType;

            return txnData;
        }

        private ITokenizeCardRequest BuildCreditSaveRequest(dynamic txnData)
        {
            var transFields = _easyIntegrator.TransFields;

            if (!string.IsNullOrEmpty(transFields.AccountData))
                txnData.cardNumber = transFields.AccountData;
            if (!string.IsNullOrEmpty(transFields.AccountExpirationDate))
                txnData.cardExpirationDate = transFields.AccountExpirationDate.Insert(2, "-");
            if (!string.IsNullOrEmpty(transFields.CVVNumber))
                txnData.cardSecurityCode = transFields.CVVNumber;

            // Wrapped as accountData, which is also the key ProcessTransaction reads errors from
            // for CreditSaveCard.
            TokenizeCardRequest request = new TokenizeCardRequest() { accountData = txnData };
            return request;
        }

        private ITransactionRequest BuildVoidRequest(dynamic txnData)
        {
            //Get Emergepay token from original txn if needed (if the original TX was a credit force)
            var originalTransactionDetails = GetTransactionFromTsl();
            if(originalTransactionDetails != null && originalTransactionDetails.TransactionType.Equals("CreditForce") && originalTransactionDetails.AdjustedTransactionResultId != null)
            {
                var originalForceTx = TslClass.GetTransactionByTransactionResultId(originalTransactionDetails.AdjustedTransactionResultId);
                // Keeps only the text after the first underscore, so "A_123" gives "123"; with no
                // underscore IndexOf returns -1 and the whole id is kept.
                txnData.uniqueTransId = originalForceTx.UniqueTransId.Substring(originalForceTx.UniqueTransId.IndexOf('_')+1);

            }
            else if(!string.IsNullOrEmpty(_easyIntegrator.TransFields.UniqueTransRef))
                txnData.uniqueTransId = _easyIntegrator.TransFields.UniqueTransRef;


            TransactionRequest request = new TransactionRequest() { transactionData = txnData };
            return request;
        }

        /// <summary>
        /// Shared by plain and tokenized sale, return, auth and force; tokenized types send the
        /// stored id, the others send raw card data.
        /// </summary>
        private ITransactionRequest BuildTransactionRequest(dynamic txnData)
        {
            var transFields = _easyIntegrator.TransFields;
            // The tip is subtracted from the total and sent apart: a total of 100 with a tip of 15
            // sends amount 85 and tipAmount 15.
            txnData.amount = (transFields.AmountTotal - transFields.AmountTip).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (ShouldAddTipAmountData())
                txnData.tipAmount = transFields.AmountTip.ToString(System.Globalization.CultureInfo.InvariantCulture);

            if (ShouldAddLevel2Data(transFields.TransType))
            {
                // Replaces the amount set above with tax removed as well: a total of 100, tip 15
                // and tax 5 sends amount 80 and taxAmount 5.
                txnData.amount = (transFields.AmountTotal - transFields.AmountTip - transFields.Level2Tax).ToString(System.Globalization.CultureInfo.InvariantCulture);
                AddLevel2Data(ref txnData);
            }

            if (IsTokenizedTransaction())
            {
                // UniqueTransRef has already lost any "EP_" prefix in ValidateFields.
                if (!string.IsNullOrEmpty(transFields.UniqueTransRef))
                    txnData.uniqueTransId = transFields.UniqueTransRef;//reference ID
            }
            else
            {
                AddCardData(ref txnData);
            }

            TransactionRequest request = new TransactionRequest() { transactionData = txnData };
            return request;
        }

        /// <summary>
        /// Never throws: HTTP errors, unreadable bodies and send failures all turn into a response
        /// with ResultStatus false. Both the request and the response are logged through LogIt,
        /// which masks card fields.
        /// </summary>
        private async Task<EmergepayPaymentResponse> ProcessTransaction(string transRequest, string url, HttpMethod method)
        {
            LogIt(transRequest ?? "", "EMERGEPAY TRANSACTION REQUEST");
            EmergepayPaymentResponse transactionResponse = new EmergepayPaymentResponse();

            try
            {
                using (var client = new HttpClient())
                {
                    var transactionJson = transRequest;
                    var request = new HttpRequestMessage(method, url);
                    // The bearer value is the result of Hatzfana.iHatzfen applied to AuthToken,
                    // not AuthToken itself.
                    request.Headers.Add("Authorization", $"Bearer {Hatzfana.iHatzfen(AuthToken)}");
                    request.Content = new StringContent(transactionJson, System.Text.Encoding.UTF8, "application/json");

                    HttpResponseMessage httpResponse = await client.SendAsync(request);
                    String data = await httpResponse.Content.ReadAsStringAsync();
                    LogIt(data ?? "", "EMERGEPAY TRANSACTION RESPONSE");
                    // The error body is parsed only on failure; if it is not valid JSON the parser
                    // throws and the catch below returns the exception message.
                    if (TransactionFailed(httpResponse))
                    {
                        dynamic dataObject = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(data, new Newtonsoft.Json.Converters.ExpandoObjectConverter());
                        dynamic errorObject = null;
                        if (Helper.ExpandoContainsKey(dataObject, "errors"))
                        {
                            // Field errors sit under accountData for CreditSaveCard and under
                            // transactionData for the other types.
                            errorObject = _easyIntegrator.TransFields.TransType.Equals("CreditSaveCard")
                                ? dataObject?.errors?.accountData
                                : dataObject?.errors?.transactionData;
                        }
                        dynamic message = string.Empty;
                        if (Helper.ExpandoContainsKey(dataObject, "message"))
                        {
                            message = dataObject?.message;
                        }
                        //check for and display user message
                        dynamic msgString = null;
                        if (Helper.ExpandoContainsKey(dataObject, "userMessage"))
                        {
                            msgString = dataObject?.userMessage;
                        }
                        // userMessage "The request is invalid." with error keys cardNumber and
                        // amount gives "The request is invalid. - [ cardNumber, amount ]". Without
                        // error keys userMessage alone is used, and without userMessage the plain
                        // message is used.
                        var errorToDisplay = 
                            errorObject != null && !string.IsNullOrWhiteSpace(msgString)
                                ? $"{msgString} - [ {String.Join(", ", ((IDictionary<string, object>)errorObject)?.Keys)} ]" 
                                : !string.IsNullOrWhiteSpace(msgString)
                                    ? msgString
                                    : message;
                        return TransactionFailedResponse(httpResponse, errorToDisplay);
                    }
                    // A success body without a transactionResponse leaves the freshly constructed
                    // default response in place.
                    EmergepayResponse response = new JavaScriptSerializer().Deserialize<EmergepayResponse>(data);
                    if (response.TransactionResponse != null)
                    {
                        transactionResponse = response.TransactionResponse;
                    }

                }
            }
            catch (Exception exc)
            {
                // Only the exception message is logged and returned; the stack trace is dropped.
                LogIt(exc.Message);
                return TransactionFailedResponse(exc.Message);
            }

            return transactionResponse;
        }

        /// <summary>
        /// taxAmount is always sent. The level2 block is sent for every type except the two force
        /// types.
        /// </summary>
        private void AddLevel2Data(ref dynamic txnData)
        {
            var transFields = _easyIntegrator.TransFields;

            txnData.taxAmount = transFields.Level2Tax.ToString(System.Globalization.CultureInfo.InvariantCulture);

            if (_easyIntegrator.TransFields.TransType != "CreditForce" && _easyIntegrator.TransFields.TransType != "TokenizedCreditForce")
            {
                txnData.level2 = new System.Dynamic.ExpandoObject();
                var defaultOrderNum = "0001";
                // Zero or negative tax marks the purchase as tax exempt.
                txnData.level2.isTaxExempt = (transFields.Level2Tax <= 0);
                txnData.level2.purchaseId = transFields.TransactionReference;
                // An empty order number is sent as "0001".
                txnData.level2.purchaseOrderNumber = string.IsNullOrEmpty(transFields.Level2OrderNumber)
                    ? defaultOrderNum
                    : transFields.Level2OrderNumber;
                if (!string.IsNullOrEmpty(transFields.Level2CustomerCode))
                    txnData.level2.customerTaxId = transFields.Level2CustomerCode.Trim();
            }
        }

        /// <summary>
        /// Only non-empty billing fields are added, so blank values are left out of the JSON rather
        /// than sent empty.
        /// </summary>
        private void AddBillingData(ref dynamic txnData)
        {
            var transFields = _easyIntegrator.TransFields;

            if (!string.IsNullOrEmpty(transFields.BillingStreetAddress))
                txnData.billingAddress =  transFields.BillingStreetAddress;
            if (!string.IsNullOrEmpty(transFields.BillingName))
                txnData.billingName = transFields.BillingName;
            if (!string.IsNullOrEmpty(transFields.BillingZip))
                txnData.billingPostalCode = transFields.BillingZip;
        }

        /// <summary>
        /// Same card fields as BuildCreditSaveRequest, used for non-tokenized payments.
        /// </summary>
        private void AddCardData(ref dynamic txnData)
        {
            var transFields = _easyIntegrator.TransFields;
            if (!string.IsNullOrEmpty(transFields.AccountData))
                txnData.cardNumber = transFields.AccountData;
            if (!string.IsNullOrEmpty(transFields.AccountExpirationDate))
                txnData.cardExpirationDate = transFields.AccountExpirationDate.Insert(2, "-");
            if (!string.IsNullOrEmpty(transFields.CVVNumber))
                txnData.cardSecurityCode = transFields.CVVNumber;
        }

        /// <summary>
        /// Returns are never sent with level 2 data, whatever the UseLevel2 setting.
        /// </summary>
        protected bool ShouldAddLevel2Data(string transType)
        {
            return _easyIntegrator.ConfigFields.UseLevel2 && 
                   (transType != "TokenizedCreditReturn" && 
                    transType != "CreditReturn");
        }

        protected bool IsTokenizedTransaction()
        {
            return (_easyIntegrator.TransFields.TransType.Equals("TokenizedCreditSale") ||
                _easyIntegrator.TransFields.TransType.Equals("TokenizedCreditReturn") ||
                _easyIntegrator.TransFields.TransType.Equals("TokenizedCreditForce") ||
                _easyIntegrator.TransFields.TransType.Equals("TokenizedCreditAuth"));
        }

        /// <summary>
        /// Tips are sent only for sales and authorizations and only when above zero; returns and
        /// forces never carry a tip field.
        /// </summary>
        protected bool ShouldAddTipAmountData()
        {
            return _easyIntegrator.TransFields.TransType switch
            {
                "CreditSale" => _easyIntegrator.TransFields.AmountTip > 0,
                "CreditAuth" => _easyIntegrator.TransFields.AmountTip > 0,
                "TokenizedCreditSale" => _easyIntegrator.TransFields.AmountTip > 0,
                "TokenizedCreditAuth" => _easyIntegrator.TransFields.AmountTip > 0,
                _ => false,
            };
        }

        /// <summary>
        /// Void and TokenizedCreditForce are the types left without billing data.
        /// </summary>
        protected bool ShouldAddBillingData()
        {
            return _easyIntegrator.TransFields.TransType switch
            {
                "CreditSale" => true,
                "CreditAuth" => true,
                "CreditReturn" => true,
                "TokenSharing" => true,
                "TokenizedCreditSale" => true,
                "TokenizedCreditReturn" => true,
                "TokenizedCreditAuth" => true,
                "CreditSaveCard" => true,
                _ => false
            };
        }

        /// <summary>
        /// Checks only that both values are non-empty; the gateway is not contacted.
        /// </summary>
        public bool CredentialsAreValid()
        {
            return !string.IsNullOrEmpty(Oid) && !string.IsNullOrEmpty(AuthToken);
        }

        /// <summary>
        /// A 200 status whose reason phrase is not exactly "OK" still counts as a failure.
        /// </summary>
        protected bool TransactionFailed(HttpResponseMessage httpResult)
        {
            return httpResult.StatusCode != HttpStatusCode.OK || httpResult.ReasonPhrase != "OK";
        }

        /// <summary>
        /// Only 400, 401 and 500 pass on the gateway message, or the reason phrase when that
        /// message is empty; every other status gets the generic message.
        /// </summary>
        protected EmergepayPaymentResponse TransactionFailedResponse(HttpResponseMessage result, string userMsg)
        {
            return result.StatusCode switch
            {
                HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized or HttpStatusCode.InternalServerError => TransactionFailedResponse(string.IsNullOrEmpty(userMsg) ? result.ReasonPhrase : userMsg),
                _ => TransactionFailedResponse()
            };
        }

        /// <summary>
        /// Null or empty input becomes the generic "try again" message.
        /// </summary>
        protected EmergepayPaymentResponse TransactionFailedResponse(string errorMessage = null)
        {
            string errorMsg = !string.IsNullOrEmpty(errorMessage) ? errorMessage : "An error has occurred, Please try again!";
            EmergepayPaymentResponse response = new EmergepayPaymentResponse() { ResultMessage = errorMsg, ResultStatus = false };
            return response;
        }

        /// <summary>
        /// Masks card data before logging and uses a default title when none is given.
        /// </summary>
        private void LogIt(string message, string title = "")
        {
            string tempTitle = string.IsNullOrEmpty(title) ? "Transacion Request Failed" : title;

            if (message.Contains("cardSecurityCode"))
            {
                // The offset of 19 skips the key, its closing quote, the colon and the opening
                // quote of the value, so "cardSecurityCode":"123" is logged with *** in place of
                // 123. Only the first occurrence is masked.
                var startIndex = message.IndexOf("cardSecurityCode") + 19;
                var digitCount = 0;
                while (startIndex + digitCount < message.Length && char.IsDigit(message[startIndex + digitCount]))
                    digitCount++;
                if (digitCount > 0)
                    message = message
                        .Remove(startIndex, digitCount)
                        .Insert(startIndex, "***");
            }

            // The card number and expiry date are replaced whole: `"cardNumber":"4111111111111111"`
            // is logged as `"cardNumber":"***"`.
            message = Regex.Replace(message, "\"(cardNumber|cardExpirationDate)\":\"[^\"]*\"", "\"$1\":\"***\"");

            _easyIntegrator.Log.log($"{tempTitle}: {message}");
        }

        /// <summary>
        /// Returns null, empty and tokens without "EP_" unchanged.
        /// </summary>
        protected string SanitizeEPToken(string token)
        {
            if(string.IsNullOrEmpty(token))
                return token;

            if(!token.Contains("EP_"))
                return token;

            // Drops the first three characters whenever "EP_" appears anywhere in the token.
            return token.Substring(3);
        }

        /// <summary>
        /// Any error from the dialog is swallowed, and the sensitive transaction fields are cleared
        /// whether the dialog succeeds or fails.
        /// </summary>
        public void InitiateCreditSaveCardView()
        {
            try
            {
                // The dialog needs a single-threaded apartment, so RunSta shows it on an STA thread
                // with its own scope, returns when it has closed and logs a failure of it.
                RentaLia.Interfaces.Utilities.ThreadGuard.RunSta(() =>
                {
                    using (SimpleInjector.Lifestyles.ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                    {
                        // Resolved inside the thread scope so that scoped services belong to the
                        // dialog's thread.
                        var screen = IOC.Kernel.Container.GetInstance<IBritetecScreen>();

                        screen.ShowDialog();
                    }
                });
            }
            catch
            {
                // ignored
            }
            finally
            {
               _easyIntegrator.TransFields.clearSensitiveFields();
            }
        }

        /// <summary>
        /// Looks up the original by OriginalUniqueTransRef; a missing original is announced on the
        /// message bus and null is returned.
        /// </summary>
        private TransactionDetails GetTransactionFromTsl()
        {
            var transaction = TslClass.GetTransaction(_easyIntegrator.TransFields?.OriginalUniqueTransRef);
            if (transaction == null)
            {
                // Published as a failed payment response with an approved amount of 0; the message
                // quotes UniqueTransRef, not the OriginalUniqueTransRef used in the lookup.
                MessageBus.Send(new CloverPaymentResponse
                {
                    ResultTxt = "FAILED",
                    Message = "Unable to find original transaction. UniqueTransRef: " + _easyIntegrator.TransFields.UniqueTransRef,
                    ApprovedAmount = "0",
                    Timestamp = DateTime.Now.ToString()
                });
            }

            return transaction;
        }
    }
}
