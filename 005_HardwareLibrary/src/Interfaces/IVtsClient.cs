using System;
using HardwareLibrary.net.cloudapp.vtsservice;

namespace HardwareLibrary.Interfaces
{
    /// <summary>The VTS client of the reporting endpoint (HardwareLibrary.VtsClient).</summary>
    public interface IVtsClient : IDisposable
    {
        string BaseUrl { get; }
        Location GetLocation(string locationId);
    }
}
