/*
 * Describes one downloadable version of a software item, with its download URL, hash and lock
 * flag. It also defines the request that wraps such a version together with an Id.
 */
using System;

namespace VTS.Client.DTOs
{
    public class SoftwareVersion : ObjectBase
    {
        public long SoftwareVersionId { get; set; }
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public bool Locked { get; set; }
        public string SoftwareHash { get; set; }
        public long SoftwareId { get; set; }
    }

    public class ManageSoftwareVersionRequest : ServiceStack.IReturn<SoftwareVersion>
    {
        public long Id { get; set; }
        public SoftwareVersion SoftwareVersion { get; set; }
    }
}
