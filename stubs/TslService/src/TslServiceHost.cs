// Stand-in for the TSL transaction-reporting service (not the real service). It answers the routes
// HardwareLibrary.TSLClass builds, over HTTP on 127.0.0.1 and localhost, from an in-memory
// TransactionStore. Replies use the envelope TSLClass reads ({Success, Status, StatusCode, Error,
// Result}); dates are written as "\/Date(ms)\/", which both JavaScriptSerializer (begin and upload
// replies) and the JSON client of the GET lookups read. The "apikey" header is not checked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandInHost;

namespace TslService
{
    public class TslServiceHost : HttpStandInHost
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };

        private readonly TransactionStore _store = new TransactionStore();

        public TslServiceHost() : base("application/json; charset=utf-8")
        {
        }

        /// <summary>Listens on http://localhost:port/ as well as http://127.0.0.1:port/.</summary>
        protected override IEnumerable<string> Prefixes(int port) => base.Prefixes(port).Concat(new[] { $"http://localhost:{port}/" });

        protected override void Serve(HttpListenerContext context) => Route(context.Request, context.Response);

        protected override string ErrorReply(Exception e) => JsonConvert.SerializeObject(Failure(500, "InternalServerError", e.Message), JsonSettings);

        private void Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            var segments = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            var post = request.HttpMethod == "POST";
            var get = request.HttpMethod == "GET";

            if (Is(segments, "Transaction", "Begin") && post)
                Begin(request, response);
            else if (Is(segments, "TransactionResult") && post)
                UploadResult(request, response);
            else if (Is(segments, "TransactionResults") && post)
                UploadResults(request, response);
            else if (Starts(segments, "Transaction", "EiServer", "Token") && segments.Length > 3 && get)
                Token(response, Rest(segments, 3));
            else if (Starts(segments, "Transaction", "EiServer", "TransactionResult") && segments.Length > 3 && get)
                Details(response, _store.FindByReference(Rest(segments, 3)));
            else if (Starts(segments, "Transaction", "ResultId") && segments.Length > 2 && get)
                Details(response, _store.FindByResultId(Rest(segments, 2)));
            else if (segments.Length == 4 && Is(segments[0], "Locations") && Is(segments[2], "Reports") && get)
                Report(request, response, segments[1], segments[3]);
            else
                WriteJson(response, 404, Failure(404, "NotFound", $"No route for {request.HttpMethod} {request.Url.AbsolutePath}"));
        }

        // POST /Transaction/Begin: the body is the serialized TSLClass; the reply carries a new id.
        private void Begin(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (!(ReadJson(request) is JObject body))
            {
                WriteJson(response, 400, Failure(400, "BadRequest", "The body must be a JSON object."));
                return;
            }
            var begun = _store.Begin(body);
            WriteJson(response, 200, Success(new JObject
            {
                ["TransactionId"] = begun.TransactionId,
                ["ExternalTransactionId"] = begun.ExternalTransactionId,
                ["InitialDate"] = begun.InitialDate
            }));
        }

        // POST /TransactionResult: one serialized TSLClass; the reply carries the stored result's Id.
        private void UploadResult(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (!(ReadJson(request) is JObject body))
            {
                WriteJson(response, 400, Failure(400, "BadRequest", "The body must be a JSON object."));
                return;
            }
            var stored = _store.SaveResult(body);
            WriteJson(response, 200, Success(new JObject { ["Id"] = stored.Id }));
        }

        // POST /TransactionResults: {"TransactionResults":[...]}; the reply's Result is true when all are stored.
        private void UploadResults(HttpListenerRequest request, HttpListenerResponse response)
        {
            var results = (ReadJson(request) as JObject)?.GetValue("TransactionResults", StringComparison.OrdinalIgnoreCase) as JArray;
            if (results == null || results.Any(r => !(r is JObject)))
            {
                var failure = Failure(400, "BadRequest", "The body must be {\"TransactionResults\": [objects]}.");
                failure["Result"] = false;
                WriteJson(response, 400, failure);
                return;
            }
            foreach (JObject result in results)
                _store.SaveResult(result);
            WriteJson(response, 200, Success(true));
        }

        // GET /Transaction/EiServer/Token/{ref}: the stored processor reference behind a reference.
        private void Token(HttpListenerResponse response, string reference)
        {
            var stored = _store.FindByReference(reference);
            var uniqueTransRef = stored?.ResultValue("UniqueTransID");
            if (string.IsNullOrWhiteSpace(uniqueTransRef))
            {
                WriteJson(response, 404, Failure(404, "NotFound", $"No token for {reference}."));
                return;
            }
            WriteJson(response, 200, Success(new JObject
            {
                ["TransactionId"] = stored.TransactionId.ToString(),
                ["UniqueTransRef"] = uniqueTransRef,
                ["AccountExpiryDate"] = stored.ResultValue("AccountExpiryDate"),
                ["CreationDate"] = stored.InitialDate,
                ["AccountCardType"] = stored.ResultValue("AccountCardType")
            }));
        }

        private void Details(HttpListenerResponse response, StoredTransaction stored)
        {
            if (stored == null)
            {
                WriteJson(response, 404, Failure(404, "NotFound", "Transaction not found."));
                return;
            }
            WriteJson(response, 200, Success(_store.Details(stored)));
        }

        // GET /Locations/{id}/Reports/{name}?format=&startDate=&endDate=&TimeZoneOffset=. TSLClass
        // reads a report from a 200 body and an error from a 200 body holding {Success, Error{Message}}.
        private void Report(HttpListenerRequest request, HttpListenerResponse response, string locationId, string reportName)
        {
            var query = request.QueryString;
            var report = _store.Report(locationId, reportName, query["format"], query["startDate"], query["endDate"],
                query["TimeZoneOffset"], out var contentType, out var error);
            if (report == null)
            {
                WriteJson(response, 200, new JObject { ["Success"] = false, ["Error"] = new JObject { ["Message"] = error } });
                return;
            }
            Write(response, 200, contentType, report);
        }

        private static JToken ReadJson(HttpListenerRequest request)
        {
            var text = ReadBody(request, request.ContentEncoding);
            try
            {
                return JToken.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static JObject Success(JToken result)
        {
            return new JObject { ["Success"] = true, ["Status"] = "OK", ["StatusCode"] = 200, ["Error"] = null, ["Result"] = result };
        }

        private static JObject Failure(int statusCode, string status, string message)
        {
            return new JObject
            {
                ["Success"] = false,
                ["Status"] = status,
                ["StatusCode"] = statusCode,
                ["Error"] = new JObject { ["Message"] = message },
                ["Result"] = null
            };
        }

        private void WriteJson(HttpListenerResponse response, int statusCode, JObject body)
        {
            Write(response, statusCode, JsonConvert.SerializeObject(body, JsonSettings));
        }

        private static bool Is(string segment, string name) => string.Equals(segment, name, StringComparison.OrdinalIgnoreCase);

        private static bool Is(string[] segments, params string[] names) => segments.Length == names.Length && Starts(segments, names);

        private static bool Starts(string[] segments, params string[] names) =>
            segments.Length >= names.Length && names.Select((n, i) => Is(segments[i], n)).All(b => b);

        // A reference may itself hold a slash, so the rest of the path is the parameter.
        private static string Rest(string[] segments, int from) => string.Join("/", segments.Skip(from));
    }
}
