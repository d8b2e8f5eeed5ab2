namespace SystemInformation
{
    /// <summary>What the updater reports to VTS about the machine it runs on.</summary>
    public class SysInfo
    {
        public string Name { get; set; }
        public string OSFullName { get; set; }
        public string OSVersion { get; set; }
        public string OSPlatform { get; set; }
        public string ServicePack { get; set; }
        /// <summary>Bytes.</summary>
        public string TotalPhysicalMemory { get; set; }
        /// <summary>Bytes.</summary>
        public string AvailablePhysicalMemory { get; set; }
    }
}
