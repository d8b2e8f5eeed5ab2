// Stand-in for the serverless gift-card service (not the real service): serves
// POST /{balance|redeem|addvalue|void} on 127.0.0.1 from an in-memory store, accepting only the
// bearer token it was configured with.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Net;
using StandInHost;

namespace ServerlessGiftService
{
    public class ServerlessGiftServiceHost : HttpStandInHost
    {
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal };

        private readonly GiftStore _store = new GiftStore();

        /// <param name="authToken">The bearer token to accept; null takes App.config "AuthToken".</param>
        public ServerlessGiftServiceHost(string authToken = null) : base("application/json; charset=utf-8")
        {
            AuthToken = authToken ?? ConfigurationManager.AppSettings["AuthToken"];
        }

        public string AuthToken { get; }
        /// <summary>The URL for the setup's TestServerlessGiftUrl / ProdServerlessGiftUrl.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>The card's balance; null for a card never given value.</summary>
        public decimal? BalanceOf(string cardNumber) => _store.BalanceOf(cardNumber);

        protected override void Serve(HttpListenerContext context)
        {
            var reply = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], ReadBody(context.Request));
            Write(context.Response, reply.Status, reply.Body.ToString(Formatting.None));
        }

        protected override string ErrorReply(Exception e) => new JObject { ["success"] = false, ["message"] = e.Message }.ToString(Formatting.None);

        private Reply Answer(string method, string path, string authorization, string body)
        {
            var operation = path.Trim('/').ToLowerInvariant();
            if (operation != "balance" && operation != "redeem" && operation != "addvalue" && operation != "void")
                return Reply.Refused(404, "No resource matches " + path + ".");
            if (string.IsNullOrEmpty(AuthToken) || authorization != "Bearer " + AuthToken)
                return Reply.Refused(401, "Invalid auth token.");
            if (!string.Equals(method, "POST", StringComparison.OrdinalIgnoreCase))
                return Reply.Refused(405, "Use POST.");
            JObject json = null;
            try { json = JsonConvert.DeserializeObject(body, ReadSettings) as JObject; }
            catch (JsonException) { }
            if (json == null) return Reply.Refused(400, "The request body is not a JSON object.");
            return _store.Run(operation, json);
        }
    }
}
