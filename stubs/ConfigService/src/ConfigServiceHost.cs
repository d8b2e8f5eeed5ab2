// Stand-in for the configuration web service (BRITETECConfigServer), not the real service. It
// answers the SOAP-RPC (encoded) calls of eiserver's client eiserver.mivonoconfig.BRITETECConfigServer
// on http://127.0.0.1:{port}/v1/BRITETECConfigServer from an in-memory store:
//   addConfiguration(UserName, Password, ApplicationID, CompanyAddress, CompanyName, ref ConfigurationKey,
//                    ConfigurationString, ExpirationDate, UserType, UsesCount, ComputerName)
//       stores the configuration under the key sent, or under a new key when none is sent, and
//       answers the key;
//   getConfiguration(ConfigurationKey, ApplicationID, ComputerName)
//       answers the configuration stored under the key for that application, or an empty string
//       for a key it does not hold, one stored for another application or one past its
//       expiration date (Setup's Download Settings reports an empty answer as an invalid key).
// A request it cannot read, or any other method, gets a SOAP fault.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Xml;
using StandInHost;

namespace ConfigService
{
    /// <summary>A configuration as addConfiguration sent it.</summary>
    public class StoredConfiguration
    {
        public string ConfigurationKey { get; set; }
        public string ConfigurationString { get; set; }
        public string ApplicationID { get; set; }
        public string UserName { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string UserType { get; set; }
        public string UsesCount { get; set; }
        public string ComputerName { get; set; }
    }

    /// <summary>A call the stand-in was sent: the method and its parameters by name.</summary>
    public class ConfigRequest
    {
        public string Method { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }

    public class ConfigServiceHost : HttpStandInHost
    {
        private const string Path = "/v1/BRITETECConfigServer";
        private const string SoapEnvelope = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string SoapEncoding = "http://schemas.xmlsoap.org/soap/encoding/";
        private const string ServiceNamespace = "http://config.example/v1/BRITETECConfigServer.wsdl";

        private readonly object _gate = new object();
        private readonly Dictionary<string, StoredConfiguration> _configurations = new Dictionary<string, StoredConfiguration>();
        private readonly List<ConfigRequest> _requests = new List<ConfigRequest>();

        public ConfigServiceHost() : base("text/xml; charset=utf-8")
        {
        }

        /// <summary>The service URL for the client's Url (or eiserver's setting eiserverLib_mivonoconfig_BRITETECConfigServer).</summary>
        public string Url => "http://127.0.0.1:" + Port + Path;

        public IReadOnlyList<StoredConfiguration> Configurations
        {
            get { lock (_gate) return _configurations.Values.ToList(); }
        }

        public IReadOnlyList<ConfigRequest> Requests
        {
            get { lock (_gate) return _requests.ToList(); }
        }

        protected override void Serve(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST" || !string.Equals(context.Request.Url.AbsolutePath.TrimEnd('/'), Path, StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }
            Write(context.Response, 200, Answer(ReadBody(context.Request)));
        }

        protected override string ErrorReply(Exception ex) =>
            Envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>", false);

        /// <summary>Reads the call from the envelope's body and gives the response envelope.</summary>
        private string Answer(string body)
        {
            var document = new XmlDocument();
            document.LoadXml(body);
            var soapBody = document.DocumentElement?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Body" && e.NamespaceURI == SoapEnvelope)
                           ?? throw new InvalidOperationException("No SOAP body.");
            var call = soapBody.ChildNodes.OfType<XmlElement>().FirstOrDefault() ?? throw new InvalidOperationException("No call in the SOAP body.");
            var parameters = call.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.LocalName, e => Value(document, e));
            lock (_gate) _requests.Add(new ConfigRequest { Method = call.LocalName, Parameters = parameters });

            switch (call.LocalName)
            {
                case "addConfiguration":
                    return Response("addConfigurationResponse", "ConfigurationKey", AddConfiguration(parameters));
                case "getConfiguration":
                    return Response("getConfigurationResponse", "ConfigurationString", GetConfiguration(parameters));
                default:
                    throw new InvalidOperationException("Unknown method " + call.LocalName + ".");
            }
        }

        private string AddConfiguration(Dictionary<string, string> p)
        {
            var key = Get(p, "ConfigurationKey");
            if (string.IsNullOrWhiteSpace(key))
                key = string.Join("-", Enumerable.Range(0, 4).Select(i => Guid.NewGuid().ToString("N").Substring(0, 4).ToUpperInvariant()));
            DateTime? expiration = null;
            if (DateTime.TryParse(Get(p, "ExpirationDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) expiration = date.Date;
            lock (_gate)
            {
                _configurations[key] = new StoredConfiguration
                {
                    ConfigurationKey = key,
                    ConfigurationString = Get(p, "ConfigurationString"),
                    ApplicationID = Get(p, "ApplicationID"),
                    UserName = Get(p, "UserName"),
                    CompanyName = Get(p, "CompanyName"),
                    CompanyAddress = Get(p, "CompanyAddress"),
                    ExpirationDate = expiration,
                    UserType = Get(p, "UserType"),
                    UsesCount = Get(p, "UsesCount"),
                    ComputerName = Get(p, "ComputerName")
                };
            }
            return key;
        }

        private string GetConfiguration(Dictionary<string, string> p)
        {
            lock (_gate)
            {
                if (!_configurations.TryGetValue(Get(p, "ConfigurationKey") ?? string.Empty, out var stored)) return string.Empty;
                var application = Get(p, "ApplicationID");
                if (!string.IsNullOrEmpty(stored.ApplicationID) && !string.Equals(stored.ApplicationID, application, StringComparison.OrdinalIgnoreCase)) return string.Empty;
                if (stored.ExpirationDate.HasValue && stored.ExpirationDate.Value < DateTime.Today) return string.Empty;
                return stored.ConfigurationString ?? string.Empty;
            }
        }

        private static string Get(Dictionary<string, string> p, string name) => p.TryGetValue(name, out var value) ? value : null;

        /// <summary>An element's text; null when it is xsi:nil; the referenced element's text for an encoded href.</summary>
        private static string Value(XmlDocument document, XmlElement element)
        {
            if (element.GetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance") == "true") return null;
            var href = element.GetAttribute("href");
            if (href.StartsWith("#"))
            {
                var target = document.SelectNodes("//*[@id]")?.OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("id") == href.Substring(1));
                return target?.InnerText;
            }
            return element.InnerText;
        }

        private static string Response(string element, string part, string value) =>
            Envelope("<tns:" + element + "><" + part + " xsi:type=\"xsd:string\">" + SecurityElement.Escape(value ?? string.Empty) + "</" + part + "></tns:" + element + ">", true);

        private static string Envelope(string content, bool encoded) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"" + SoapEnvelope + "\" xmlns:soapenc=\"" + SoapEncoding + "\" xmlns:tns=\"" + ServiceNamespace +
            "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
            "<soap:Body" + (encoded ? " soap:encodingStyle=\"" + SoapEncoding + "\"" : string.Empty) + ">" + content + "</soap:Body></soap:Envelope>";
    }
}
