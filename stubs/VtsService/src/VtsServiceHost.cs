// Stand-in for the VTS version-tracking service (which cannot be had here): a plain HTTP service on
// 127.0.0.1 answering the routes VTS.Client's VtsTools calls, from an in-memory store. GET requests
// carry their fields in the query string, POST requests a JSON body; answers are JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandInHost;

namespace VtsService
{
    public class VtsServiceHost : HttpStandInHost
    {
        public VtsServiceHost() : base("application/json")
        {
        }

        public VtsStore Store { get; } = new VtsStore();

        /// <summary>The service root, e.g. http://127.0.0.1:26021/vts/ (VtsTools' VTSServiceUrl without the slash).</summary>
        public string BaseUrl { get; private set; }

        protected override IEnumerable<string> Prefixes(int port)
        {
            BaseUrl = string.Format("http://127.0.0.1:{0}/vts/", port);
            yield return BaseUrl;
        }

        protected override string ErrorReply(Exception e) => e.Message;

        public void AddLocation(string locationId, string name, string merchantId = null, string sourceKey = null)
        {
            lock (Store.Sync)
                Store.Locations.Add(new StoredLocation { LocationId = locationId, LocationName = name, MerchantId = merchantId, SourceKey = sourceKey });
        }

        public StoredComputer AddComputer(string locationId, string name, string computerId = null)
        {
            var computer = new StoredComputer { ComputerId = computerId ?? Guid.NewGuid().ToString(), ComputerName = name, LocationId = locationId };
            lock (Store.Sync)
                Store.Computers.Add(computer);
            return computer;
        }

        public StoredIpDevice AddIpDevice(string locationId, string name, string ipAddress, int port)
        {
            lock (Store.Sync)
            {
                var device = new StoredIpDevice { ID = Store.IpDevices.Count + 1, Name = name, IPAddress = ipAddress, Port = port, LocationId = locationId };
                Store.IpDevices.Add(device);
                return device;
            }
        }

        /// <summary>
        /// Publishes a new version of a software with its installer file. The hash is the file's SHA-1
        /// unless another is given (a damaged publication).
        /// </summary>
        public StoredVersion AddSoftwareVersion(string softwareName, string version, string fileName, byte[] installer, string hash = null)
        {
            lock (Store.Sync)
            {
                var known = Store.Versions.FirstOrDefault(v => string.Equals(v.SoftwareName, softwareName, StringComparison.OrdinalIgnoreCase));
                var stored = new StoredVersion
                {
                    SoftwareVersionId = Store.Versions.Count + 1,
                    SoftwareId = known?.SoftwareId ?? Store.Versions.Select(v => v.SoftwareId).DefaultIfEmpty(0).Max() + 1,
                    SoftwareName = softwareName,
                    Version = version,
                    DownloadUrl = BaseUrl + "files/" + fileName,
                    SoftwareHash = hash ?? VtsStore.Sha1(installer)
                };
                Store.Files[fileName] = installer;
                Store.Versions.Add(stored);
                return stored;
            }
        }

        protected override void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var route = request.Url.AbsolutePath.Substring(new Uri(BaseUrl).AbsolutePath.Length).Trim('/');
            var query = request.QueryString;
            JObject body = null;
            if (request.HasEntityBody)
                body = JObject.Parse(ReadBody(request));

            object answer;
            lock (Store.Sync)
            {
                if (request.HttpMethod == "GET" && route.StartsWith("files/"))
                {
                    byte[] file;
                    if (!Store.Files.TryGetValue(route.Substring("files/".Length), out file))
                    {
                        Write(context.Response, 404, null);
                        return;
                    }
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.OutputStream.Write(file, 0, file.Length);
                    return;
                }
                switch (request.HttpMethod + " " + route)
                {
                    case "GET Computer":
                        answer = Store.Computers.FirstOrDefault(c => c.ComputerId == query["ComputerId"]);
                        break;
                    case "POST Computer":
                        answer = Register((string)body["LocationId"], (string)body["ComputerName"]);
                        break;
                    case "POST ComputerRequestByMid":
                        answer = Register(Store.Locations.FirstOrDefault(l => l.MerchantId != null && l.MerchantId == (string)body["MID"])?.LocationId,
                            (string)body["Computer"]?["ComputerName"]);
                        break;
                    case "POST ComputerRequestBySourceKey":
                        answer = Register(Store.Locations.FirstOrDefault(l => l.SourceKey != null && l.SourceKey == (string)body["SourceKey"])?.LocationId,
                            (string)body["Computer"]?["ComputerName"]);
                        break;
                    case "GET Location":
                        var location = Store.Locations.FirstOrDefault(l => l.LocationId == query["Id"]);
                        answer = location == null ? null : new { Location = location };
                        break;
                    case "GET ComputerSoftware":
                        var log = Store.TransactionLogs.FirstOrDefault(l => (string)l["TransactionLogId"] == query["Id"]);
                        answer = log == null ? null : SoftwareFor((string)log["ComputerId"]);
                        break;
                    case "GET ComputerSoftwareByComputer":
                        answer = SoftwareFor(query["Id"]);
                        break;
                    case "POST TransactionLog":
                        var posted = (JObject)body["Log"];
                        if (Store.Computers.All(c => c.ComputerId != (string)posted["ComputerId"]))
                        {
                            Write(context.Response, 404, "Unknown computer " + posted["ComputerId"]);
                            return;
                        }
                        posted["TransactionLogId"] = Store.TransactionLogs.Count + 1;
                        posted["CreatedOn"] = DateTime.Now;
                        Store.TransactionLogs.Add(posted);
                        answer = posted;
                        break;
                    case "POST TransactionLogDetail":
                        foreach (JObject detail in (JArray)body["LogDetails"] ?? new JArray())
                            Store.TransactionLogDetails.Add(detail);
                        answer = new { };
                        break;
                    case "POST AssemblyLog":
                        answer = LogAssemblies(context, body);
                        if (answer == null)
                            return;
                        break;
                    case "GET IpDevicesByLocation":
                        answer = new { IpDevices = Store.IpDevices.Where(d => d.LocationId == query["LocationId"]).ToList() };
                        break;
                    case "GET IpDeviceByComputer":
                    case "POST IpDeviceByComputer":
                        var user = Store.Computers.FirstOrDefault(c => c.ComputerId == (body == null ? query["ComputerId"] : (string)body["ComputerId"]));
                        if (user != null && body != null) user.IpDeviceId = (long)body["IpDeviceId"];
                        answer = user == null ? null : new { IpDevice = Store.IpDevices.FirstOrDefault(d => d.ID == user.IpDeviceId) };
                        break;
                    case "POST GeneralTransactionLog":
                        Store.Exceptions.Add((JObject)body["Log"]);
                        answer = new { };
                        break;
                    default:
                        Write(context.Response, 404, "No route " + request.HttpMethod + " " + route);
                        return;
                }
            }
            if (answer == null)
                Write(context.Response, 404, null);
            else
                Write(context.Response, 200, JsonConvert.SerializeObject(answer));
        }

        private object Register(string locationId, string computerName)
        {
            if (locationId == null || Store.Locations.All(l => l.LocationId != locationId))
                return null;
            var computer = new StoredComputer { ComputerId = Guid.NewGuid().ToString(), ComputerName = computerName, LocationId = locationId };
            Store.Computers.Add(computer);
            return computer;
        }

        private object SoftwareFor(string computerId)
        {
            if (Store.Computers.All(c => c.ComputerId != computerId))
                return null;
            return Store.CurrentVersions().Select(v => new
            {
                v.SoftwareName,
                CurrentVersion = v.Version,
                v.DownloadUrl,
                v.SoftwareId,
                v.SoftwareHash,
                CurrentSoftwareVersionId = v.SoftwareVersionId
            }).ToList();
        }

        private object LogAssemblies(HttpListenerContext context, JObject body)
        {
            var logId = (long)body["TransactionLogId"];
            var log = Store.TransactionLogs.FirstOrDefault(l => (long)l["TransactionLogId"] == logId);
            var computer = log == null ? null : Store.Computers.FirstOrDefault(c => c.ComputerId == (string)log["ComputerId"]);
            if (computer == null)
            {
                Write(context.Response, 404, "Unknown transaction log " + logId);
                return null;
            }
            if (computer.Quarantined)
            {
                Write(context.Response, 409, "Computer " + computer.ComputerId + " is quarantined");
                return null;
            }
            foreach (var assembly in (JArray)body["CurrentAssemblies"] ?? new JArray())
                Store.AssemblyLogs.Add(new StoredAssembly
                {
                    TransactionLogId = logId,
                    SoftwareName = (string)assembly["SoftwareName"],
                    CurrentVersion = (string)assembly["CurrentVersion"],
                    LID = (string)assembly["LID"]
                });
            return new { };
        }
    }
}
