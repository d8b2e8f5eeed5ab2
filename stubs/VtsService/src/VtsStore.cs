// Stand-in for the VTS version-tracking service: its in-memory store.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace VtsService
{
    public class StoredLocation
    {
        public string LocationId { get; set; }
        public string LocationName { get; set; }
        public string MerchantId { get; set; }
        public string SourceKey { get; set; }
    }

    public class StoredComputer
    {
        public string ComputerId { get; set; }
        public string ComputerName { get; set; }
        public string LocationId { get; set; }
        public bool Frozen { get; set; }
        /// <summary>A quarantined computer's assembly reports are refused with 409.</summary>
        public bool Quarantined { get; set; }
        /// <summary>The IP card device (TransLink) this computer uses; 0 for none.</summary>
        public long IpDeviceId { get; set; }
    }

    /// <summary>An IP card device (TransLink) of a location.</summary>
    public class StoredIpDevice
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public string LocationId { get; set; }
    }

    public class StoredVersion
    {
        public long SoftwareVersionId { get; set; }
        public long SoftwareId { get; set; }
        public string SoftwareName { get; set; }
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public string SoftwareHash { get; set; }
    }

    public class StoredAssembly
    {
        public long TransactionLogId { get; set; }
        public string SoftwareName { get; set; }
        public string CurrentVersion { get; set; }
        public string LID { get; set; }
    }

    public class VtsStore
    {
        public readonly object Sync = new object();
        public List<StoredLocation> Locations { get; } = new List<StoredLocation>();
        public List<StoredComputer> Computers { get; } = new List<StoredComputer>();
        public List<StoredVersion> Versions { get; } = new List<StoredVersion>();
        public List<StoredIpDevice> IpDevices { get; } = new List<StoredIpDevice>();
        /// <summary>Installer files by name, served under files/.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
        public List<JObject> TransactionLogs { get; } = new List<JObject>();
        public List<JObject> TransactionLogDetails { get; } = new List<JObject>();
        public List<StoredAssembly> AssemblyLogs { get; } = new List<StoredAssembly>();
        public List<JObject> Exceptions { get; } = new List<JObject>();

        /// <summary>The newest version of each software: what every computer should run.</summary>
        public List<StoredVersion> CurrentVersions()
        {
            return Versions.GroupBy(v => v.SoftwareId).Select(g => g.OrderBy(v => v.SoftwareVersionId).Last()).ToList();
        }

        public static string Sha1(byte[] data)
        {
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("X2")));
        }
    }
}
