// Stand-in for the serverless gift-card service (not the real service): serves
// POST /{balance|redeem|addvalue|void} on 127.0.0.1 from an in-memory store, accepting only the
// bearer token it was configured with.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ServerlessGiftService
{
    public class ServerlessGiftServiceHost
    {
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal };

        private readonly GiftStore _store = new GiftStore();
        private HttpListener _listener;
        private Thread _loop;

        /// <param name="authToken">The bearer token to accept; null takes App.config "AuthToken".</param>
        public ServerlessGiftServiceHost(string authToken = null)
        {
            AuthToken = authToken ?? ConfigurationManager.AppSettings["AuthToken"];
        }

        public string AuthToken { get; }
        public int Port { get; private set; }
        /// <summary>The URL for the setup's TestServerlessGiftUrl / ProdServerlessGiftUrl.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>The card's balance; null for a card never given value.</summary>
        public decimal? BalanceOf(string cardNumber) => _store.BalanceOf(cardNumber);

        /// <summary>Listens on http://127.0.0.1:{port}/; a port of 0 or less takes a free one.</summary>
        public void Start(int port)
        {
            if (port <= 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _loop = new Thread(Listen) { IsBackground = true, Name = "ServerlessGiftService" };
            _loop.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener == null) return;
            listener.Stop();
            listener.Close();
            _loop?.Join(2000);
        }

        private void Listen()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var reply = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], body);
                Write(context.Response, reply.Status, reply.Body);
            }
            catch (Exception e)
            {
                try { Write(context.Response, 500, new JObject { ["success"] = false, ["message"] = e.Message }); } catch { /* client gone */ }
            }
        }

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

        private static void Write(HttpListenerResponse response, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            response.StatusCode = status;
            response.StatusDescription = Reason(status);
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                default: return "Internal Server Error";
            }
        }
    }
}
