// Stand-in for the Emergepay REST gateway (not the real service): serves
// {PUT|POST} /virtualterminal/v1/orgs/{oid}/transactions/{op} on 127.0.0.1 from an in-memory store,
// accepting only the bearer token it was configured with.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace EmergepayService
{
    public class EmergepayServiceHost
    {
        private static readonly Regex Route = new Regex("^/virtualterminal/v1/orgs/([^/]+)/transactions/([^/]+)/?$");

        private readonly Gateway _gateway = new Gateway();
        private HttpListener _listener;
        private Thread _loop;

        /// <param name="token">The bearer token to accept; null takes App.config "Token".</param>
        public EmergepayServiceHost(string token = null)
        {
            Token = token ?? ConfigurationManager.AppSettings["Token"];
        }

        public string Token { get; }
        public int Port { get; private set; }
        /// <summary>The base URL 012 builds its transaction URLs on ({base}/{oid}/transactions/{op}).</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/virtualterminal/v1/orgs";
        /// <summary>A copy of the store: every request sent to a transaction route, in arrival order.</summary>
        public IReadOnlyList<StoredTransaction> Transactions => _gateway.Snapshot();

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
            _loop = new Thread(Listen) { IsBackground = true, Name = "EmergepayService" };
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
                try { Write(context.Response, 500, new JObject { ["message"] = e.Message }); } catch { /* client gone */ }
            }
        }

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
