using System.Diagnostics;

namespace HardwareLibrary
{
    /// <summary>The id of the Windows logon session the EI server runs in (one EI server runs per session).</summary>
    public static class LogonIdLookup
    {
        public static string GetLogonId()
        {
            using (var process = Process.GetCurrentProcess())
                return process.SessionId.ToString();
        }
    }
}
