// The stand-ins' shared HTTP hosting (part of the stand-ins, not of any real service): an
// HttpListener on 127.0.0.1 that a stand-in service derives from. It takes a free port when asked,
// hands each request to the service's Serve on the thread pool, answers a request Serve throws on
// with status 500 and the service's ErrorReply, and closes every response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInHost
{
    public abstract class HttpStandInHost
    {
        private volatile HttpListener _listener;
        private Thread _loop;

        /// <param name="contentType">The content type of the service's replies and of its error reply.</param>
        protected HttpStandInHost(string contentType)
        {
            ContentType = contentType;
        }

        protected string ContentType { get; }
        public int Port { get; private set; }

        /// <summary>Listens on http://127.0.0.1:{port}/ (or the service's Prefixes); a port of 0 or less takes a free one.</summary>
        public void Start(int port)
        {
            if (_listener != null) throw new InvalidOperationException("The service is already started.");
            if (port <= 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            var listener = new HttpListener();
            foreach (var prefix in Prefixes(port))
                listener.Prefixes.Add(prefix);
            listener.Start();
            _listener = listener;
            _loop = new Thread(() => Listen(listener)) { IsBackground = true, Name = GetType().Name };
            _loop.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            if (listener == null) return;
            _listener = null;
            listener.Close();
            _loop.Join(5000);
            _loop = null;
        }

        /// <summary>The URL prefixes to listen on.</summary>
        protected virtual IEnumerable<string> Prefixes(int port)
        {
            yield return "http://127.0.0.1:" + port + "/";
        }

        /// <summary>Answers one request; the response is closed after it.</summary>
        protected abstract void Serve(HttpListenerContext context);

        /// <summary>The body of the status-500 reply to a request Serve threw on.</summary>
        protected abstract string ErrorReply(Exception error);

        protected static string ReadBody(HttpListenerRequest request, Encoding encoding = null)
        {
            using (var reader = new StreamReader(request.InputStream, encoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        protected void Write(HttpListenerResponse response, int status, string text) => Write(response, status, ContentType, text);

        protected static void Write(HttpListenerResponse response, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            response.StatusCode = status;
            response.StatusDescription = Reason(status);
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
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
                case 409: return "Conflict";
                default: return "Internal Server Error";
            }
        }

        private void Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException)
                {
                    if (_listener != listener) return;
                    continue;
                }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                Serve(context);
            }
            catch (Exception e)
            {
                try { Write(context.Response, 500, ErrorReply(e)); } catch (Exception) { /* client gone */ }
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }
    }
}
