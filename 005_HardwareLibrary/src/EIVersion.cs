using System.Reflection;
using System.Windows.Forms;

namespace HardwareLibrary
{
    /// <summary>
    /// The EI server's version, from the program that runs it. The DLL edition's version text
    /// contains "dll"; every other edition runs in standard mode.
    /// </summary>
    public static class EIVersion
    {
        /// <summary>full: all four parts (for example 5.4.0.12), else three (5.4.0).</summary>
        public static string GetVersion(bool full)
        {
            var version = (Assembly.GetEntryAssembly() ?? typeof(EIVersion).Assembly).GetName().Version;
            return version.ToString(full ? 4 : 3);
        }

        public static bool inStandardMode()
        {
            return !GetVersion(false).ToLower().Contains("dll");
        }

        public static void setBarVersion(ToolStripStatusLabel label)
        {
            label.Text = "Version: " + GetVersion(true);
        }
    }
}
