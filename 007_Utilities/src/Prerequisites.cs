/*
 * Checks the local machine against the update prerequisites. GetFrameworkVersion maps the registry
 * Release number of .NET Framework 4.x to a FrameworkVersion value. IsMinimumOperatingSystem
 * requires an NT platform at version 6.1 or above, combining Environment.OSVersion with the
 * product type reported by GetVersionEx.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Utilities
{
    public static class Prerequisites
    {
        /// <summary>
        /// With the default ANSI character set, the 128-character szCSDVersion field is marshalled
        /// as 128 single bytes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        ///     Gets the version of .net installed on the local computer.
        /// </summary>
        /// <returns>FrameworkVersion Enumerator</returns>
        public static FrameworkVersion GetFrameworkVersion()
        {
            // The 32-bit registry view is opened explicitly, so the same key is read whether the
            // process runs as 32-bit or 64-bit.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (key == null)
                    return FrameworkVersion.Unknown;

                // Convert.ToInt32 turns a missing Release value (null) into 0, which maps to
                // NotFourFive.
                var releaseKey = Convert.ToInt32(key.GetValue("Release"));
                return CheckFor45DotVersion(releaseKey);
            }
        }

        /// <summary>
        /// Thresholds are tested from highest down and the first match wins; a release of 378700
        /// passes 378675 but not 379893, giving FourFiveOneOrLater.
        /// </summary>
        private static FrameworkVersion CheckFor45DotVersion(int releaseKey)
        {
            // .NET Framework 4.5.2 or later.
            if (releaseKey >= 379893)
            {
                return FrameworkVersion.FourFiveTwoOrLater;
            }
            // .NET Framework 4.5.1 or later.
            if (releaseKey >= 378675)
            {
                return FrameworkVersion.FourFiveOneOrLater;
            }
            //.NET Framework 4.5 or later.
            if (releaseKey >= 378389)
            {
                return FrameworkVersion.FourFiveOrLater;
            }

            return FrameworkVersion.NotFourFive;
        }

        /// <summary>
        ///     Gets the Operating System Version
        ///     0 - Win32S
        ///     1 - Win32Windows
        ///     2 - Win32NT
        ///     3 - wince
        ///     4 - Unix
        /// </summary>
        /// <returns>PlatformId</returns>
        public static PlatformID GetOperatingSystemVersion()
        {
            // Returns only the platform family, not a version number.
            return Environment.OSVersion.Platform;
        }

        public static bool IsMinimumOperatingSystem()
        {
            var osInfo = Environment.OSVersion;
            var isNtPlatform = false;

            // Determine if this is an NT platform (Win 9x return Win32Windows)
            switch (osInfo.Platform)
            {
                case PlatformID.Win32NT:
                    isNtPlatform = true;
                    break;
            }

            // Unsupported OS
            if (!isNtPlatform)
                return false;

            //Get the product type.
            var osVersionInfo = new OSVERSIONINFOEX {dwOSVersionInfoSize = Marshal.SizeOf(typeof (OSVERSIONINFOEX))};
            // The size field must be set before the call so the function knows which structure
            // layout it was given.
            GetVersionEx(ref osVersionInfo);

            //Check for the minimum operating system.
            // Windows 7 -> 6.1 or higher.
            if (osInfo.Version.Major < 6)
                return false;

            // Worked cases: 6.0 fails here, while 6.1 and 10.0 go on to the product type check.
            if (osInfo.Version.Major == 6 && osInfo.Version.Minor < 1)
                return false;

            // A product type of 3 is rejected even when the version is high enough.
            if (osVersionInfo.wProductType == 3)
                return false;

            return true;
        }

        //http://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            /// <summary>
            /// LayoutKind.Sequential marshals fields in declaration order, so their order and sizes
            /// must match the native structure.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }
    }
}
