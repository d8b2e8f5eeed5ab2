// Stand-in for the Emergepay REST gateway (not the real service): serves
// {PUT|POST} /virtualterminal/v1/orgs/{oid}/transactions/{op} on 127.0.0.1 from an in-memory store,
// accepting only the bearer token it was configured with.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text.RegularExpressions;
using StandInHost;

namespace EmergepayService
{
    public class EmergepayServiceHost : HttpStandInHost
    {
        private static readonly Regex Route = new Regex("^/virtualterminal/v1/orgs/([^/]+)/transactions/([^/]+)/?$");

        private readonly Gateway _gateway = new Gateway();

        /// <param name="token">The bearer token to accept; null takes App.config "Token".</param>
        public EmergepayServiceHost(string token = null) : base("application/json; charset=utf-8")
        {
            Token = token ?? ConfigurationManager.AppSettings["Token"];
        }

        public string Token { get; }
        /// <summary>The base URL 012 builds its transaction URLs on ({base}/{oid}/transactions/{op}).</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/virtualterminal/v1/orgs";
        /// <summary>A copy of the store: every request sent to a transaction route, in arrival order.</summary>
        public IReadOnlyList<StoredTransaction> Transactions => _gateway.Snapshot();

        protected override void Serve(HttpListenerContext context)
        {
            var reply = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], ReadBody(context.Request));
            Write(context.Response, reply.Status, reply.Body.ToString(Formatting.None));
        }

        protected override string ErrorReply(Exception e) => new JObject { ["message"] = e.Message }.ToString(Formatting.None);

        private Reply Answer(string method, string path, string authorization, string body)
        {
            var match = Route.Match(path);
            if (!match.Success)
                return Reply.Error(404, "No resource matches " + path + ".");
            var oid = Uri.UnescapeDataString(match.Groups[1].Value);
            var op = match.Groups[2].Value;
            var expectedMethod = Gateway.MethodOf(op);
            if (expectedMethod == null)
                return Reply.Error(404, "Unknown transaction operation '" + op + "'.");

            Reply refused = null;
            JObject json = null;
            if (string.IsNullOrEmpty(Token) || authorization != "Bearer " + Token)
                refused = Reply.Error(401, "Authorization has been denied for this request.");
            else if (!string.Equals(method, expectedMethod, StringComparison.OrdinalIgnoreCase))
                refused = Reply.Error(405, "The operation '" + op + "' takes " + expectedMethod + ", not " + method + ".");
            else
            {
                try { json = JsonConvert.DeserializeObject(body) as JObject; }
                catch (JsonException) { }
                if (json == null) refused = Reply.Error(400, "The request body is not a JSON object.");
            }
            return _gateway.Run(oid, op, body, json, refused);
        }
    }
}
