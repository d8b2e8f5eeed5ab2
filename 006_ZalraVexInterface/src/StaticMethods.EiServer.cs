using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace ZalraVex.Interface
{
    // Helpers the EI server's windows, panels and screens use.
    public static partial class StaticMethods
    {
        /// <summary>Set by Setup from the "disable voice authorisation" option; panels read it.</summary>
        public static bool DisableVoiceAuthIsChecked { get; set; }

        /// <summary>Sets an attribute; with removeWhenEmpty an empty value removes it instead.</summary>
        public static void SetAttribute(XmlElement element, string name, string value, bool removeWhenEmpty = false)
        {
            if (removeWhenEmpty && string.IsNullOrEmpty(value)) element.RemoveAttribute(name);
            else element.SetAttribute(name, value ?? string.Empty);
        }

        /// <summary>A whole number, or 0 when the text is not one.</summary>
        public static int ParseInt(string value) => ParseInt(value, 0);


        /// <summary>A gateway date ("yyyy-MM-dd"), or null when there is none.</summary>
        public static DateTime? ParseGatewayDate(string value) =>
            DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : (DateTime?)null;

        /// <summary>True when the text is one or more digits.</summary>
        public static bool IsNumeric(this string value) => !string.IsNullOrEmpty(value) && value.All(char.IsDigit);

        public static bool ContainsDigits(this string value) => value != null && value.Any(char.IsDigit);

        public static bool ContainsSpecialCharacters(this string value) => value != null && value.Any(c => !char.IsLetterOrDigit(c));

        /// <summary>
        /// True for a card expiry "MMYY" (or "MM/YY") with a month 01-12 that has not passed.
        /// </summary>
        public static bool ValidateExpDate(this string value)
        {
            var digits = new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digits.Length != 4) return false;
            var month = int.Parse(digits.Substring(0, 2));
            var year = 2000 + int.Parse(digits.Substring(2, 2));
            if (month < 1 || month > 12) return false;
            var now = DateTime.Now;
            return year > now.Year || (year == now.Year && month >= now.Month);
        }

        /// <summary>Every character but the last four replaced by '*'; same length.</summary>
        public static string MaskAccount(this string account)
        {
            if (string.IsNullOrEmpty(account) || account.Length <= 4) return account ?? string.Empty;
            return new string('*', account.Length - 4) + account.Substring(account.Length - 4);
        }

        /// <summary>The last four digits behind a fixed mask: "************1234".</summary>
        public static string MaskAndTruncate(string account)
        {
            if (string.IsNullOrEmpty(account)) return string.Empty;
            var last4 = account.Length <= 4 ? account : account.Substring(account.Length - 4);
            return "************" + last4;
        }

        /// <summary>True for the test and development reporting endpoints.</summary>
        public static bool IsTest(eReportingEndpoint endpoint) =>
            !endpoint.ToString().StartsWith("Production", StringComparison.OrdinalIgnoreCase);

        /// <summary>The names of this computer's serial ports.</summary>
        public static string[] FindPorts() => SerialPort.GetPortNames().Distinct().OrderBy(p => p.Length).ThenBy(p => p).ToArray();

        /// <summary>Writes a zip archive holding the one file (replacing an existing archive).</summary>
        public static void CreateZipFile(string zipPath, string filePath)
        {
            if (File.Exists(zipPath)) File.Delete(zipPath);
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
        }

        /// <summary>
        /// Makes sure the folder the PAX driver logs to exists; false (the panel then refuses to
        /// save) when it cannot be created.
        /// </summary>
        public static bool PaxLogCheck()
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalriNex", "Log", "EIServer");
                Directory.CreateDirectory(folder);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [DllImport("user32.dll")] public static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")] public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Removes WPF's tablet (stylus) support, which can hang touch-screen POS computers: each
        /// tablet device is taken out of WPF's stylus handling.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            var devices = System.Windows.Input.Tablet.TabletDevices;
            if (devices.Count == 0) return;
            var stylusLogicType = typeof(System.Windows.Input.InputManager).Assembly.GetType("System.Windows.Input.StylusLogic");
            if (stylusLogicType == null) return;
            var stylusLogic = typeof(System.Windows.Input.InputManager)
                .GetProperty("StylusLogic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                ?.GetValue(System.Windows.Input.InputManager.Current, null);
            var remove = stylusLogicType.GetMethod("OnTabletRemoved", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (stylusLogic == null || remove == null) return;
            for (var count = devices.Count; count > 0 && devices.Count > 0; count--) remove.Invoke(stylusLogic, new object[] { (uint)0 });
        }

        /// <summary>A short id: the first eight hex digits of the GUID.</summary>
        public static string ShortId(this Guid guid) => guid.ToString("N").Substring(0, 8);

        /// <summary>The card type of a vault payment method's CardType (the gateway's brand name or letter).</summary>
        public static string CustomerCardType(string cardType) => CardTypeParser.ParseUsaEpayCardType(cardType);

        /// <summary>
        /// The reference of the earlier transaction the request names, as the commands use it:
        /// trimmed, and "" where the POS sent none ("" or "0").
        /// </summary>
        public static string FixTransactionReference(IEasyIntegrator easyIntegrator, string command)
        {
            var reference = (easyIntegrator.TransFields.UniqueTransRef ?? string.Empty).Trim();
            return reference == "0" ? string.Empty : reference;
        }
    }
}
