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
    }
}
