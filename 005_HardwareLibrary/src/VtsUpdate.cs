using System;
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
