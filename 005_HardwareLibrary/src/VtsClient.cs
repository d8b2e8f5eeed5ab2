/*
 * Fetches location records from the VTS service as JSON. The constructor reads the API key once,
 * while BaseUrl rereads the endpoint on every access. The first use of Client builds one
 * JsonServiceClient with that URL and an x-apikey header, and keeps it until Dispose.
 */
using System;
using ZalraVex.Interface;
using HardwareLibrary.Interfaces;
using HardwareLibrary.net.cloudapp.vtsservice;
using ServiceStack;

namespace HardwareLibrary
{
    public class VtsClient : IVtsClient, IDisposable
    {
        readonly IEasyIntegrator _easyIntegrator;
        public VtsClient(IEasyIntegrator easyIntegrator){
            _easyIntegrator = easyIntegrator;
            setApiKey();
        }
        private string _apiKey { get; set; }
        private void setApiKey(){
            _apiKey = _easyIntegrator.CommunicationFields.ReportingEndpoint.getTSLApiKey();
        }

        public string BaseUrl
        {
            get
            {
                return _easyIntegrator.CommunicationFields.ReportingEndpoint.getVTSUrl() + "/vts";
            }
        }
        private IJsonServiceClient _client;
        public IJsonServiceClient Client
        {
            get
            {
                // The client keeps the URL and key it was created with, so later endpoint changes
                // do not reach it.
                return _client ?? (_client = new JsonServiceClient(BaseUrl)
                {
                    Headers = { { "x-apikey", _apiKey } }
                });
            }
        }
        public void Dispose()
        {
            _client?.Dispose();
        }

        public Location GetLocation(string locationId)
        {
            // The id is percent-escaped so that characters such as '/' stay inside a single path
            // segment.
            var encodedVtsLocationId = Uri.EscapeDataString(locationId);

            var request = $"/Location/{encodedVtsLocationId}";
            var response = Client.Get<LocationEnvelope>(request);
           
            return response?.Location;
        }

        private class LocationEnvelope
        {
            public Location Location { get; set; }
        }

    }
}
