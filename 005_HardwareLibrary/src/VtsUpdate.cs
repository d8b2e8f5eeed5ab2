using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using VTS.Client.DTOs;
using Messaging;
using Messaging.Messages;
using VTS.Client;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// Registers and looks up this computer in VTS through VTS.Client, at the VTS service of the
    /// reporting endpoint (StaticMethods.getVTSUrl). Every call gives null when VTS cannot answer.
    /// </summary>
    public static class VtsUpdate
    {
        private static VtsTools Tools(eReportingEndpoint endpoint, string computerId)
        {
            return new VtsTools(new AuthenticatedJsonServiceClient(endpoint.getVTSUrl() + "/vts", computerId ?? ""), computerId);
        }

        /// <summary>Registers this computer (by its machine name) at the location.</summary>
        public static Computer RegisterComputer(string locationId, eReportingEndpoint endpoint)
        {
            return Call(() => Tools(endpoint, "").RegisterComputer(locationId, Environment.MachineName), "RegisterComputer");
        }

        /// <summary>Registers this computer at the location whose gateway source key this is.</summary>
        public static Computer RegisterComputerBySourceKey(string sourceKey, eReportingEndpoint endpoint)
        {
            return Call(() => Tools(endpoint, "").RegisterComputerBySourceKey(sourceKey, Environment.MachineName), "RegisterComputerBySourceKey");
        }

        public static Computer GetComputer(string computerId, eReportingEndpoint endpoint)
        {
            return Call(() => Tools(endpoint, computerId).GetComputer(computerId), "GetComputer");
        }

        /// <summary>
        /// The idle-screen image VTS keeps for the location's devices of this type (for example
        /// MT30S): the file "files/&lt;location id&gt;/&lt;device type&gt;.bmp" of the VTS service. Null when
        /// it has none or cannot be reached.
        /// </summary>
        public static Image GetMt30Image(string locationId, string deviceType, eReportingEndpoint endpoint)
        {
            if (string.IsNullOrWhiteSpace(locationId) || string.IsNullOrWhiteSpace(deviceType)) return null;
            var url = endpoint.getVTSUrl() + "/vts/files/" + Uri.EscapeDataString(locationId) + "/" + Uri.EscapeDataString(deviceType) + ".bmp";
            try
            {
                using (var client = new WebClient())
                {
                    var bytes = client.DownloadData(url);
                    // Image.FromStream needs its stream for the image's lifetime.
                    return Image.FromStream(new MemoryStream(bytes));
                }
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage { Text = "Exception in VtsUpdate.GetMt30Image : " + e.Message });
                return null;
            }
        }

        /// <summary>
        /// Tells VTS what runs on this computer: a transaction log (machine and OS) for the hub's
        /// computer id, and the assemblies the updater recorded for its location. Nothing is sent
        /// without both ids; failures are logged.
        /// </summary>
        public static void updateVts(IEasyIntegrator easyIntegrator)
        {
            var locationId = easyIntegrator.ConfigFields.LocationId;
            var computerId = easyIntegrator.ConfigFields.ComputerId;
            if (string.IsNullOrWhiteSpace(locationId) || string.IsNullOrWhiteSpace(computerId)) return;
            try
            {
                var tools = Tools(easyIntegrator.CommunicationFields.ReportingEndpoint, computerId);
                var log = tools.PostTransactionLog(new TransactionLog
                {
                    ComputerId = computerId,
                    CreatedOn = DateTime.Now,
                    Name = Environment.MachineName,
                    OSVersion = Environment.OSVersion.VersionString,
                    OSPlatform = Environment.OSVersion.Platform.ToString(),
                    ServicePack = Environment.OSVersion.ServicePack
                });
                var assemblies = global::Utilities.FileHelper.GetAssemblies(locationId)
                    .Select(a => new CurrentAssembly { CurrentVersion = a.CurrentVersion, LID = locationId, SoftwareName = a.Name })
                    .ToList();
                if (log != null && assemblies.Count > 0)
                    tools.PostAssemblyLogDetails(assemblies, log.TransactionLogId);
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage { Text = "Exception in VtsUpdate.updateVts : " + e.Message });
            }
        }

        private static Computer Call(Func<VTS.Client.DTOs.Computer> call, string name)
        {
            try
            {
                return Computer.From(call());
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage { Text = "Exception in VtsUpdate." + name + " : " + e.Message });
                return null;
            }
        }
    }
}
