// Stand-in for the ServiceStack client library (not served here): only the members the suite calls.
// Real HTTP: GET/DELETE send the request DTO's properties in the query string, other methods send it
// as a JSON body; the answer's JSON is read with Newtonsoft.Json.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStack
{
    public interface IJsonServiceClient : IDisposable
    {
        TResponse Get<TResponse>(string relativeOrAbsoluteUrl);
    }

    public abstract class ServiceClientBase : IDisposable
    {
        protected ServiceClientBase(string baseUri)
        {
            BaseUri = baseUri;
        }

        public string BaseUri { get; set; }

        /// <summary>Headers sent with every request.</summary>
        public NameValueCollection Headers { get; } = new NameValueCollection();

        public TResponse Get<TResponse>(string relativeOrAbsoluteUrl)
        {
            return Send<TResponse>("GET", relativeOrAbsoluteUrl, null);
        }

        public TResponse Send<TResponse>(string httpMethod, string relativeOrAbsoluteUrl, object request)
        {
            var url = ToAbsoluteUrl(relativeOrAbsoluteUrl);
            var hasBody = request != null && httpMethod != "GET" && httpMethod != "DELETE";
            if (request != null && !hasBody)
                url += (url.Contains("?") ? "&" : "?") + ToQueryString(request);

            var web = (HttpWebRequest)WebRequest.Create(url);
            web.Method = httpMethod;
            web.Accept = "application/json";
            foreach (string name in Headers)
                web.Headers[name] = Headers[name];
            if (hasBody)
            {
                // The body is written by Newtonsoft.Json with its defaults, so null properties are
                // sent and dates go out in ISO 8601 form, whereas ServiceStack's own serializer by
                // default leaves out null properties and writes dates as /Date(...)/.
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                web.ContentType = "application/json";
                web.ContentLength = body.Length;
                using (var stream = web.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }

            string json;
            try
            {
                using (var response = (HttpWebResponse)web.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    json = reader.ReadToEnd();
            }
            catch (WebException e) when (e.Response is HttpWebResponse error)
            {
                // Only the status and the raw body are kept here, whereas ServiceStack's client
                // also reads an error body into the exception's response DTO and error code.
                var failure = new WebServiceException(error.StatusDescription)
                {
                    StatusCode = (int)error.StatusCode,
                    StatusDescription = error.StatusDescription
                };
                using (error)
                using (var reader = new StreamReader(error.GetResponseStream(), Encoding.UTF8))
                    failure.ResponseBody = reader.ReadToEnd();
                throw failure;
            }
            return string.IsNullOrWhiteSpace(json) ? default(TResponse) : JsonConvert.DeserializeObject<TResponse>(json);
        }

        private string ToAbsoluteUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var absolute) && (absolute.Scheme == "http" || absolute.Scheme == "https"))
                return url;
            return BaseUri.TrimEnd('/') + "/" + url.TrimStart('/');
        }

        private static string ToQueryString(object request)
        {
            var pairs = JObject.FromObject(request).Properties()
                .Where(p => p.Value.Type != JTokenType.Null)
                .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(ToQueryValue(p.Value)));
            return string.Join("&", pairs);
        }

        private static string ToQueryValue(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Object:
                case JTokenType.Array:
                    return value.ToString(Formatting.None);
                case JTokenType.Date:
                    return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
                case JTokenType.Boolean:
                    return (bool)value ? "true" : "false";
                default:
                    return Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
            }
        }

        public void Dispose()
        {
        }
    }

    public class JsonServiceClient : ServiceClientBase, IJsonServiceClient
    {
        public JsonServiceClient(string baseUri) : base(baseUri) { }
    }
}
