/*
 * Subclasses the ServiceStack JSON client so that every request it sends carries the given
 * computer id in an x-cid header.
 */
using ServiceStack;

namespace VTS.Client
{
    public class AuthenticatedJsonServiceClient : JsonServiceClient
    {
        public AuthenticatedJsonServiceClient(string baseUri, string computerId)
            : base(baseUri)
        {
            this.Headers.Add("x-cid", computerId);
        }
    }
}
