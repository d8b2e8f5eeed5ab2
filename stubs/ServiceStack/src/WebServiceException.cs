// Stand-in for the ServiceStack client library (not served here): only the members the suite calls.
using System;

namespace ServiceStack.ServiceClient.Web
{
    /// <summary>
    /// An HTTP error answer of a service (status not 2xx). The older name of the type: parts of the
    /// suite catch it under this namespace, so the client's exception derives from it.
    /// </summary>
    public class WebServiceException : Exception
    {
        public WebServiceException(string message) : base(message) { }

        public int StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string ResponseBody { get; set; }
    }
}

namespace ServiceStack
{
    /// <summary>What <see cref="ServiceClientBase"/> throws for an HTTP error answer.</summary>
    public class WebServiceException : ServiceClient.Web.WebServiceException
    {
        public WebServiceException(string message) : base(message) { }
    }
}
