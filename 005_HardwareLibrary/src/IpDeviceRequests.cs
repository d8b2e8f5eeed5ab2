using System;
using System.Collections.Generic;
using System.Linq;
using Messaging;
using Messaging.Messages;
using ServiceStack;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// The location's IP card devices (TransLink) and the one each computer uses, as the VTS
    /// service of the reporting endpoint keeps them: GET IpDevicesByLocation?LocationId=,
    /// GET IpDeviceByComputer?ComputerId= and POST IpDeviceByComputer { ComputerId, IpDeviceId }.
    /// </summary>
    public class IpDeviceRequests : IIpDeviceRequests
    {
        private readonly IEasyIntegrator _easyIntegrator;

        public IpDeviceRequests(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        /// <summary>The location's devices; none when VTS cannot be reached.</summary>
        public IEnumerable<IpDevice> GetIpDevicesForLocation(string locationId)
        {
            return Call(client => client.Get<IpDevicesResponse>("/IpDevicesByLocation?LocationId=" + Uri.EscapeDataString(locationId))?.IpDevices,
                        "GetIpDevicesForLocation") ?? Enumerable.Empty<IpDevice>();
        }

        /// <summary>The computer's device; null when it has none or VTS cannot be reached.</summary>
        public IpDevice GetIpDeviceForComputer(string computerId)
        {
            return Call(client => client.Get<IpDeviceResponse>("/IpDeviceByComputer?ComputerId=" + Uri.EscapeDataString(computerId))?.IpDevice,
                        "GetIpDeviceForComputer");
        }

        public void SetDeviceForComputer(string computerId, long deviceId)
        {
            Call(client => client.Send<IpDeviceResponse>("POST", "/IpDeviceByComputer",
                                                         new IpDeviceAssignment { ComputerId = computerId, IpDeviceId = deviceId }), "SetDeviceForComputer");
        }

        private T Call<T>(Func<JsonServiceClient, T> call, string name) where T : class
        {
            var endpoint = _easyIntegrator.CommunicationFields.ReportingEndpoint;
            try
            {
                using (var client = new JsonServiceClient(endpoint.getVTSUrl() + "/vts"))
                {
                    client.Headers.Add("x-apikey", endpoint.getTSLApiKey());
                    return call(client);
                }
            }
            catch (Exception e)
            {
                MessageBus.Send(new LogMessage { Text = "Exception in IpDeviceRequests." + name + " : " + e.Message });
                return null;
            }
        }

        private class IpDevicesResponse
        {
            public List<IpDevice> IpDevices { get; set; }
        }

        private class IpDeviceResponse
        {
            public IpDevice IpDevice { get; set; }
        }

        private class IpDeviceAssignment
        {
            public string ComputerId { get; set; }
            public long IpDeviceId { get; set; }
        }
    }
}
