using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace ZalraVex.Interface
{
    /// <summary>Helpers shared by the EI server and its devices: setup XML, parsing, paths, endpoints.</summary>
    public static partial class StaticMethods
    {
        #region Setup XML

        /// <summary>Parses a setup (or a request carrying one); a blank text gives an empty Document.</summary>
        public static XmlDocument BuildParamsDocument(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(string.IsNullOrWhiteSpace(xml) ? "<Document/>" : xml);
            return doc;
        }

        /// <summary>The first element named name below parent, or null (parent null too).</summary>
        public static XmlElement GetElement(this XmlElement parent, string name)
        {
            return parent?.GetElementsByTagName(name).OfType<XmlElement>().FirstOrDefault();
        }

        /// <summary>As GetElement; with create, a missing element is added as a child of parent.</summary>
        public static XmlElement GetElement(this XmlElement parent, string name, bool create)
        {
            var element = GetElement(parent, name);
            if (element == null && create && parent != null)
                element = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
            return element;
        }

        /// <summary>The attribute's text; "" when the element or the attribute is missing.</summary>
        public static string GetField(this XmlElement element, string name)
        {
            return element == null ? "" : element.GetAttribute(name);
        }

        public static bool GetBoolField(this XmlElement element, string name)
        {
            return GetBoolField(element, name, false);
        }

        /// <summary>The attribute read with IsTrue; defaultValue when it is missing or blank.</summary>
        public static bool GetBoolField(this XmlElement element, string name, bool defaultValue)
        {
            var value = GetField(element, name);
            return string.IsNullOrWhiteSpace(value) ? defaultValue : IsTrue(value);
        }

        public static int GetIntField(this XmlElement element, string name, int defaultValue)
        {
            return ParseInt(GetField(element, name), defaultValue);
        }

        #endregion

        #region Parsing

        /// <summary>True for "true", "yes", "y" and "1", in any case.</summary>
        public static bool IsTrue(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            switch (value.Trim().ToLowerInvariant())
            {
                case "true":
                case "yes":
                case "y":
                case "1":
                    return true;
                default:
                    return false;
            }
        }

        public static int ParseInt(string value, int defaultValue)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        /// <summary>An amount such as "12.50" or "$1,012.50"; 0 when it does not parse.</summary>
        public static decimal ParseAmount(this string value)
        {
            return decimal.TryParse(value, NumberStyles.Currency, CultureInfo.InvariantCulture, out var result) ? result : 0m;
        }

        public static bool IsBase64String(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Length % 4 != 0) return false;
            try
            {
                Convert.FromBase64String(value);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes value fit a field: null becomes "", with trim surrounding blanks go, with
        /// digitsOnly everything but digits goes, and the rest is cut to maxLength.
        /// </summary>
        public static void Validatestring(ref string value, int maxLength, bool digitsOnly, bool trim)
        {
            value = value ?? "";
            if (trim) value = value.Trim();
            if (digitsOnly) value = new string(value.Where(char.IsDigit).ToArray());
            if (value.Length > maxLength) value = value.Substring(0, maxLength);
        }

        /// <summary>All but the last four characters replaced by X, for example XXXXXXXXXXXX1111.</summary>
        public static string MaskAccountNumber(this string account)
        {
            if (string.IsNullOrEmpty(account) || account.Length <= 4) return account;
            return new string('X', account.Length - 4) + account.Substring(account.Length - 4);
        }

        #endregion

        #region Paths and devices

        /// <summary>The EI server's data folder (logs, user files), ending with a separator.</summary>
        public static string DefaultPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalriNex", "EIServer")
                    + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>A path as typed or sent: without surrounding blanks and quotes and invalid characters.</summary>
        public static string SanitizePath(this string path)
        {
            if (path == null) return "";
            path = path.Trim().Trim('"');
            return new string(path.Where(c => !Path.GetInvalidPathChars().Contains(c)).ToArray());
        }

        private static readonly string[] PaxAndroidModels =
        {
            "A35", "A77", "A80", "A800", "A920", "A920PRO", "A930", "ARIES6", "ARIES8", "E600", "E700", "IM30"
        };

        /// <summary>True when the PAX device in use (PaxDeviceSubTypes) runs Android.</summary>
        public static bool IsPaxAndroidDevice()
        {
            var model = PaxDeviceSubTypes.CurrentPaxDeviceSubtype;
            return !string.IsNullOrWhiteSpace(model) && PaxAndroidModels.Contains(model.Trim().ToUpperInvariant());
        }

        #endregion

        #region Endpoints

        /// <summary>The reporting service's keys are not part of the tree; every endpoint gets this placeholder.</summary>
        private const string TSL_API_KEY = "TSL_API_KEY_PLACEHOLDER";

        public static string getTSLApiKey(this eReportingEndpoint endpoint)
        {
            return TSL_API_KEY;
        }

        /// <summary>The VTS service of the Localhostapi endpoint; tests point it at their own 127.0.0.1 port.</summary>
        public static string VtsLocalhostApiUrl { get; set; } = "http://localhost:26021";

        /// <summary>The VTS service's base URL (without "/vts") for the reporting endpoint.</summary>
        public static string getVTSUrl(this eReportingEndpoint endpoint)
        {
            return endpoint == eReportingEndpoint.Localhostapi ? VtsLocalhostApiUrl : "http://vts2.example";
        }

        #endregion

        #region Driver helpers

        /// <summary>The attribute's text; defaultValue when the element or the attribute is missing or blank.</summary>
        public static string GetField(this XmlElement element, string name, string defaultValue)
        {
            var value = GetField(element, name);
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }

        /// <summary>The attribute as a number; 0 when it is missing or does not parse.</summary>
        public static int GetIntField(this XmlElement element, string name)
        {
            return GetIntField(element, name, 0);
        }

        /// <summary>The attribute as an amount (ParseDecimal); 0 when it is missing or does not parse.</summary>
        public static decimal GetDecimalField(this XmlElement element, string name)
        {
            return ParseDecimal(GetField(element, name));
        }

        /// <summary>Writes the attribute (null as ""); nothing happens without an element.</summary>
        public static void SetAttribute(XmlElement element, string name, string value)
        {
            element?.SetAttribute(name, value ?? "");
        }

        /// <summary>A number such as "12.50" or "-3"; 0 when it does not parse.</summary>
        public static decimal ParseDecimal(string value)
        {
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var result) ? result : 0m;
        }

        /// <summary>An amount with two decimals and no currency sign, for example "1012.50".</summary>
        public static string FormatAsAmount(this decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>The last count characters (all of a shorter text; "" for null).</summary>
        public static string Last(this string value, int count)
        {
            if (string.IsNullOrEmpty(value)) return "";
            return value.Length <= count ? value : value.Substring(value.Length - count);
        }

        /// <summary>The last four characters, for example the visible digits of a masked account.</summary>
        public static string LastFourCharacters(this string value)
        {
            return Last(value, 4);
        }

        /// <summary>The digits of value, cut or right-padded with zeros to length (for example a ZIP code).</summary>
        public static string GetDigitsWithPadding(this string value, int length)
        {
            var digits = new string((value ?? "").Where(char.IsDigit).ToArray());
            return digits.Length >= length ? digits.Substring(0, length) : digits.PadRight(length, '0');
        }

        /// <summary>The first run of digits in value, at most maxLength of them (for example the house number of a street address).</summary>
        public static string GetFirstContiguousDigitsFromString(this string value, int maxLength)
        {
            var digits = new string((value ?? "").SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
            return digits.Length > maxLength ? digits.Substring(0, maxLength) : digits;
        }

        /// <summary>
        /// True when a device signature holds strokes: it is not blank and, after its device
        /// prefix (for example "MT30:" or "CLOVER:"), the data is not empty.
        /// </summary>
        public static bool IsValidSignature(this string signature)
        {
            if (string.IsNullOrWhiteSpace(signature)) return false;
            var data = signature.Substring(signature.IndexOf(':') + 1);
            return !string.IsNullOrWhiteSpace(data);
        }

        /// <summary>The cardholder verification method a device reports (EMV CVM code) in words; "" for none reported.</summary>
        public static string GetFriendlyCVM(this int cvm)
        {
            switch (cvm)
            {
                case 0: return "Failed CVM";
                case 1: return "Offline PIN";
                case 2: return "Online PIN";
                case 3: return "Offline PIN and Signature";
                case 4: return "Enciphered Offline PIN";
                case 5: return "Enciphered Offline PIN and Signature";
                case 6: return "Signature";
                case 7: return "No CVM";
                default: return "";
            }
        }

        /// <summary>The elements of a device's extended data (a run of "&lt;Tag&gt;value&lt;/Tag&gt;"), by tag name.</summary>
        private static System.Collections.Generic.Dictionary<string, string> ExtDataTags(string extData)
        {
            var tags = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(extData)) return tags;
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml("<ExtData>" + extData + "</ExtData>");
                foreach (var element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    tags[element.Name] = element.InnerText;
            }
            catch (XmlException)
            {
            }
            return tags;
        }

        /// <summary>
        /// Reads a device's extended data. Each field comes from the tag of its name, the name on
        /// the card from PLNameOnCard; missing numbers are 0, a missing CVM is -1.
        /// </summary>
        public static DTO.ExtData ParseExtData(this string extData)
        {
            var tags = ExtDataTags(extData);
            string Text(string tag) => tags.TryGetValue(tag, out var value) ? value : "";
            return new DTO.ExtData
            {
                AppName = Text("AppName"),
                AppVersion = Text("AppVersion"),
                SN = Text("SN"),
                BillingName = Text("PLNameOnCard"),
                SignatureStatusNum = Text("SignatureStatusNum"),
                CardBin = Text("CardBin"),
                EDCType = Text("EDCType"),
                Token = Text("Token"),
                BatchNum = Text("BatchNum"),
                GlobalUID = Text("GlobalUID"),
                ExpDate = Text("ExpDate"),
                AID = Text("AID"),
                TVR = Text("TVR"),
                TSI = Text("TSI"),
                CVM = ParseInt(Text("CVM"), -1),
                ProgramType = ParseInt(Text("ProgramType"), 0),
                EntryMethod = ParseInt(Text("EntryMethod"), 0),
                TipAmount = ParseDecimal(Text("TipAmount")),
                CashBackAmount = ParseDecimal(Text("CashBackAmount")),
                AmountDue = ParseDecimal(Text("AmountDue"))
            };
        }

        /// <summary>The extended data with tag set to value: replaced where the tag is present, else added at the end.</summary>
        public static string ModifyExtData(string extData, string tag, string value)
        {
            extData = extData ?? "";
            var element = "<" + tag + ">" + System.Security.SecurityElement.Escape(value ?? "") + "</" + tag + ">";
            var pattern = "<" + System.Text.RegularExpressions.Regex.Escape(tag) + ">.*?</" + System.Text.RegularExpressions.Regex.Escape(tag) + ">";
            var regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Singleline);
            return regex.IsMatch(extData) ? regex.Replace(extData, element.Replace("$", "$$"), 1) : extData + element;
        }

        /// <summary>
        /// Pings the device's address and logs the result with the address's line of the ARP
        /// table (whether the computer still knows the device's network card). With alert, the
        /// result is shown as well.
        /// </summary>
        public static void LogPingAndArpResults(IEasyIntegrator easyIntegrator, string ip, bool alert)
        {
            if (string.IsNullOrWhiteSpace(ip)) return;
            string ping;
            try
            {
                using (var pinger = new System.Net.NetworkInformation.Ping())
                {
                    var reply = pinger.Send(ip.Trim(), 1000);
                    ping = $"Ping {ip}: {reply.Status}" + (reply.Status == System.Net.NetworkInformation.IPStatus.Success ? $" ({reply.RoundtripTime} ms)" : "");
                }
            }
            catch (Exception e)
            {
                ping = $"Ping {ip}: {e.GetBaseException().Message}";
            }

            string arp;
            try
            {
                var info = new System.Diagnostics.ProcessStartInfo("arp", "-a " + ip.Trim())
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = System.Diagnostics.Process.Start(info))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                    var line = output.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains(ip.Trim()));
                    arp = $"ARP {ip}: " + (string.IsNullOrEmpty(line) ? "no entry" : line);
                }
            }
            catch (Exception e)
            {
                arp = $"ARP {ip}: {e.GetBaseException().Message}";
            }

            easyIntegrator?.Log?.log(ping + Environment.NewLine + arp, Messaging.Verbosity.Always);
            if (alert)
                Messaging.MessageBus.Send(new Messaging.Messages.ShowAlertMessage { Message = ping, Message2 = arp });
        }

        /// <summary>True for the Clover driver (by the name it reports).</summary>
        public static bool IsClover(this IDevice device)
        {
            return device != null && string.Equals(device.DeviceName, "Clover", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
