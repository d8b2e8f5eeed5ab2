/*
 * Each public operation builds its JSON body and hands it to Post. Post reads the URL and token
 * from CommunicationFields on every call, sends the request and turns the reply into a
 * ServerlessGiftResult through Read. A missing URL, an HTTP error status and a failure without any
 * response are each answered as a result with Success false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;
using ZalraVex.Interface;

namespace ServerlessGiftIntegration
{
    /// <summary>
    /// Client of the serverless gift-card service at CommunicationFields.ServerlessGiftUrl (the
    /// test or production URL of the setup's mode). Each operation is a JSON POST to
    /// {url}/{balance|redeem|addvalue|void} with the setup's auth token as a Bearer token:
    /// request { cardNumber, amount, reference, transactionId }, answer { success, message,
    /// balance, amount, transactionId, approvalCode }. A refusal comes back with success false
    /// (an HTTP error carrying such an answer is read the same way); no answer at all gives
    /// "Failure Connecting."
    /// </summary>
    public class ServerlessGift : IServerlessGift
    {
        /// <summary>
        /// Set as HttpWebRequest.Timeout, which is in milliseconds, so the limit is 30 seconds.
        /// </summary>
        private const int TIMEOUT_MS = 30000;
        private readonly IEasyIntegrator _easyIntegrator;
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer();

        public ServerlessGift(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        public ServerlessGiftResult Balance(string cardNumber) =>
            Post("balance", new Dictionary<string, object> { { "cardNumber", cardNumber } });

        /// <summary>
        /// A null reference is sent as an empty string, and the amount goes into the body as a JSON
        /// number.
        /// </summary>
        public ServerlessGiftResult Redeem(string cardNumber, decimal amount, string reference) =>
            Post("redeem", new Dictionary<string, object> { { "cardNumber", cardNumber }, { "amount", amount }, { "reference", reference ?? "" } });

        public ServerlessGiftResult AddValue(string cardNumber, decimal amount, string reference) =>
            Post("addvalue", new Dictionary<string, object> { { "cardNumber", cardNumber }, { "amount", amount }, { "reference", reference ?? "" } });

        public ServerlessGiftResult Void(string transactionId) =>
            Post("void", new Dictionary<string, object> { { "transactionId", transactionId } });

        private ServerlessGiftResult Post(string operation, Dictionary<string, object> body)
        {
            // Trailing slashes are trimmed so base and operation join with exactly one '/',
            // whether or not the setup's URL ends in one.
            var baseUrl = (_easyIntegrator.CommunicationFields.ServerlessGiftUrl ?? "").TrimEnd('/');
            if (string.IsNullOrWhiteSpace(baseUrl))
                return new ServerlessGiftResult { Success = false, Message = "No serverless gift URL in the setup." };
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(baseUrl + "/" + operation);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Timeout = TIMEOUT_MS;
                // The setup's token is passed through Hatzfana.iHatzfen, and the result follows
                // the Bearer prefix.
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + Hatzfana.iHatzfen(_easyIntegrator.CommunicationFields.ServerlessGiftAuthToken);
                var bytes = Encoding.UTF8.GetBytes(_json.Serialize(body));
                // The body must be written and its stream closed before GetResponse sends the
                // request and waits for the reply.
                using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                    return Read(response);
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                // GetResponse throws WebException for an error status. When a response came with
                // it, its body is read like a normal answer, but Success is forced to false.
                using (response)
                {
                    var result = Read(response);
                    // When the body has no message, the status is used instead; for example, 401
                    // with description Unauthorized gives "401 Unauthorized".
                    if (string.IsNullOrWhiteSpace(result.Message)) result.Message = (int)response.StatusCode + " " + response.StatusDescription;
                    result.Success = false;
                    return result;
                }
            }
            catch (Exception e)
            {
                // Any other failure, such as a timeout, a bad URL or no connection, is only
                // logged, and the caller gets a fixed message.
                MessageBus.Send(new LogMessage { Text = "Exception in ServerlessGift." + operation + " : " + e.Message });
                return new ServerlessGiftResult { Success = false, Message = "Failure Connecting." };
            }
        }

        private ServerlessGiftResult Read(HttpWebResponse response)
        {
            string text;
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null, Encoding.UTF8)) text = reader.ReadToEnd();
            var result = new ServerlessGiftResult();
            Dictionary<string, object> fields;
            // Text that is not valid JSON makes Deserialize throw ArgumentException. That is
            // caught, so the reply gives a default result with Success false.
            try { fields = _json.Deserialize<Dictionary<string, object>>(text); }
            catch (ArgumentException) { fields = null; }
            if (fields == null) return result;

            // A missing or null value reads as an empty string; numbers and booleans are formatted
            // with the invariant culture.
            string Text(string name) => fields.TryGetValue(name, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : "";
            // Amounts go through their text, so 12.5 as a JSON number and "12.5" as a string both
            // give 12.5; anything unparsable gives 0.
            decimal Amount(string name) => decimal.TryParse(Text(name), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;
            // A JSON true is formatted as "True" before IsTrue tests it.
            result.Success = Text("success").IsTrue();
            result.Message = Text("message");
            result.Balance = Amount("balance");
            result.Amount = Amount("amount");
            result.TransactionId = Text("transactionId");
            result.ApprovalCode = Text("approvalCode");
            return result;
        }
    }
}
