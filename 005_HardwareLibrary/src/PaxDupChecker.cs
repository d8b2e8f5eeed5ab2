using System;
using System.Globalization;
using System.IO;
using System.Xml;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// The duplicate check of one PAX transaction. BeginTransaction records the transaction (its
    /// amount, the terminal, the device reference it is expected to get and its fields) in a file
    /// per terminal; CompleteTransaction, which the EI server calls once the reply went out without
    /// a device error, drops it. A record still there when the next transaction is checked is one
    /// that never finished (a lost connection): IsDuplicateDetected then makes it this checker's
    /// TransLog, so the driver can look that transaction up on the terminal and recover it.
    /// </summary>
    public class PaxDupChecker : IPaxDupChecker
    {
        public PaxDupChecker(decimal amountTotal, string serial, int expectedDeviceRef)
        {
            TransLog = new PaxTransLog { AmountTotal = amountTotal, Serial = serial ?? string.Empty, DeviceTransactionId = expectedDeviceRef };
        }

        /// <summary>The transaction guarded: this one, or after IsDuplicateDetected the unfinished one on record.</summary>
        public PaxTransLog TransLog { get; private set; }

        public TransFields TransFields
        {
            get => TransLog.TransFields;
            set => TransLog.TransFields = value;
        }

        public int DeviceTransactionId
        {
            get => TransLog.DeviceTransactionId;
            set => TransLog.DeviceTransactionId = value;
        }

        /// <summary>The folder of the records: %ProgramData%\GalriNex\EIServer.</summary>
        public static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalriNex", "EIServer");

        private string LogFile => Path.Combine(LogFolder, "PaxTransLog_" + TransLog.Serial + ".xml");

        /// <summary>
        /// Start when no unfinished transaction of this terminal is on record; otherwise that
        /// transaction becomes TransLog, and the answer is Unfinished when it was for the same
        /// amount, Duplicate when for another.
        /// </summary>
        public DuplicateStatus IsDuplicateDetected()
        {
            var logged = PaxTransLog.Load(LogFile);
            if (logged == null) return DuplicateStatus.Start;
            var amount = TransLog.AmountTotal;
            TransLog = logged;
            return logged.AmountTotal == amount ? DuplicateStatus.Unfinished : DuplicateStatus.Duplicate;
        }

        public void BeginTransaction()
        {
            Directory.CreateDirectory(LogFolder);
            TransLog.Began = DateTime.Now;
            TransLog.Save(LogFile);
        }

        public void CompleteTransaction()
        {
            if (File.Exists(LogFile)) File.Delete(LogFile);
        }
    }

    /// <summary>The record of a PAX transaction under way.</summary>
    public class PaxTransLog
    {
        public string Serial { get; set; } = string.Empty;
        public decimal AmountTotal { get; set; }
        /// <summary>The terminal's reference number the transaction gets (its record in the local detail report).</summary>
        public int DeviceTransactionId { get; set; }
        public DateTime Began { get; set; }
        public TransFields TransFields { get; set; } = new TransFields(null);

        public override string ToString() =>
            $"{TransFields?.TransType} {AmountTotal.ToString("0.00", CultureInfo.InvariantCulture)} on terminal {Serial}, device reference {DeviceTransactionId}, begun {Began:yyyy-MM-dd HH:mm:ss}";

        internal void Save(string file)
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("PaxTransLog");
            doc.AppendChild(root);
            root.SetAttribute("Serial", Serial);
            root.SetAttribute("AmountTotal", AmountTotal.ToString(CultureInfo.InvariantCulture));
            root.SetAttribute("DeviceTransactionId", DeviceTransactionId.ToString(CultureInfo.InvariantCulture));
            root.SetAttribute("Began", Began.ToString("o", CultureInfo.InvariantCulture));
            var fields = doc.CreateElement("TransFields");
            root.AppendChild(fields);
            foreach (var property in typeof(TransFields).GetProperties())
            {
                if (!property.CanRead || !property.CanWrite || !IsPlain(property.PropertyType) || TransFields == null) continue;
                fields.SetAttribute(property.Name, Convert.ToString(property.GetValue(TransFields), CultureInfo.InvariantCulture));
            }
            doc.Save(file);
        }

        /// <summary>The record in the file; null when there is none or it cannot be read.</summary>
        internal static PaxTransLog Load(string file)
        {
            try
            {
                if (!File.Exists(file)) return null;
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(file);
                var root = doc.DocumentElement;
                var log = new PaxTransLog
                {
                    Serial = root.GetAttribute("Serial"),
                    AmountTotal = decimal.Parse(root.GetAttribute("AmountTotal"), CultureInfo.InvariantCulture),
                    DeviceTransactionId = int.Parse(root.GetAttribute("DeviceTransactionId"), CultureInfo.InvariantCulture),
                    Began = DateTime.Parse(root.GetAttribute("Began"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                };
                if (root["TransFields"] is XmlElement fields)
                {
                    foreach (var property in typeof(TransFields).GetProperties())
                    {
                        if (!property.CanWrite || !IsPlain(property.PropertyType) || !fields.HasAttribute(property.Name)) continue;
                        property.SetValue(log.TransFields, Convert.ChangeType(fields.GetAttribute(property.Name), property.PropertyType, CultureInfo.InvariantCulture));
                    }
                }
                return log;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException || e is FormatException || e is OverflowException)
            {
                return null;
            }
        }

        private static bool IsPlain(Type type) =>
            type == typeof(string) || type == typeof(decimal) || type == typeof(bool) || type == typeof(int);
    }
}
