/*
 * Gathers the machine name, operating system details and physical memory into a SysInfo, with
 * every number stored as a string. GetSysInfo reads the name and OS fields from Environment and
 * gets both memory sizes, in bytes, from ReadMemory. ReadMemory calls the Win32
 * GlobalMemoryStatusEx on Windows NT platforms and reads /proc/meminfo elsewhere. Any figure
 * neither source supplies is reported as 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SystemInformation
{
    /// <summary>Reads the machine's name, operating system and memory.</summary>
    public class Utils
    {
        public SysInfo GetSysInfo()
        {
            var os = Environment.OSVersion;
            ulong total, available;
            ReadMemory(out total, out available);
            return new SysInfo
            {
                Name = Environment.MachineName,
                OSFullName = os.VersionString,
                OSVersion = os.Version.ToString(),
                OSPlatform = os.Platform.ToString(),
                ServicePack = os.ServicePack,
                TotalPhysicalMemory = total.ToString(),
                AvailablePhysicalMemory = available.ToString()
            };
        }

        private static void ReadMemory(out ulong total, out ulong available)
        {
            // Zeroing first gives both out parameters a value on every early return, so a failed
            // call, a missing file or an absent line is reported as 0.
            total = available = 0;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // GlobalMemoryStatusEx requires dwLength to hold the struct's size before the
                // call; these two uints and seven ulongs make 64 bytes.
                var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
                if (GlobalMemoryStatusEx(ref status))
                {
                    total = status.ullTotalPhys;
                    available = status.ullAvailPhys;
                }
                return;
            }
            // Elsewhere (Mono on Linux) the kernel's figures, given in kB.
            const string meminfo = "/proc/meminfo";
            if (!File.Exists(meminfo))
                return;
            foreach (var line in File.ReadAllLines(meminfo))
            {
                // Splitting on colons and spaces and dropping empty entries turns "MemTotal:
                // 16384 kB" into "MemTotal", "16384", "kB", so parts[1] is the number; a line
                // without a numeric second field is skipped.
                var parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || !ulong.TryParse(parts[1], out var kb))
                    continue;
                // The file gives kB, so 16384 becomes 16777216 bytes; if a key appeared twice, the
                // later line would win.
                if (parts[0] == "MemTotal") total = kb * 1024;
                if (parts[0] == "MemAvailable") available = kb * 1024;
            }
        }

        /// <summary>
        /// Sequential layout keeps the fields in the native order the Win32 call fills them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);
    }
}
