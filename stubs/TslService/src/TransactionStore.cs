// Stand-in for the TSL transaction-reporting service (not the real service): the in-memory store
// behind TslServiceHost. It keeps every begun transaction and every uploaded result (the JSON of a
// serialized TSLClass: top-level ids and dates, transFields, resultsFields, ...), answers lookups
// from them and computes reports from them. Nothing is kept on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TslService
{
    public class StoredTransaction
    {
        public Guid TransactionId { get; set; }
        public string ExternalTransactionId { get; set; }
        public DateTime InitialDate { get; set; }
        /// <summary>Id of the stored result; null until a result is uploaded.</summary>
        public string Id { get; set; }
        public DateTime ReceivedDate { get; set; }
        /// <summary>The last body received for the transaction (begin, then result).</summary>
        public JObject Body { get; set; }
        /// <summary>1 once an approved void of this transaction is stored.</summary>
        public int? AdjustmentTypeId { get; set; }
        /// <summary>For a force: the result Id of the transaction it completed.</summary>
        public string AdjustedTransactionResultId { get; set; }

        public string ResultValue(string name) => Value(Body, "resultsFields", name);

        public string TransValue(string name) => Value(Body, "transFields", name);

        public string TransactionType => First(ResultValue("TransactionType"), TransValue("TransType"));

        public bool Approved => ResultToken("ResultStatus")?.Type == JTokenType.Boolean && (bool)ResultToken("ResultStatus");

        public decimal AmountProcessed =>
            decimal.TryParse(ResultValue("AmountProcessed"), NumberStyles.Any, CultureInfo.InvariantCulture, out var amount) ? amount : 0m;

        /// <summary>When the transaction happened: the computer's time it reported, else when it arrived.</summary>
        public DateTime Date => Body.GetValue("ComputerDateTime", StringComparison.OrdinalIgnoreCase) is JValue v && v.Type == JTokenType.Date
            ? ((DateTime)v).ToUniversalTime()
            : ReceivedDate;

        public JToken ResultToken(string name) => Part(Body, "resultsFields")?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        internal static JObject Part(JObject body, string name) => body.GetValue(name, StringComparison.OrdinalIgnoreCase) as JObject;

        internal static string Value(JObject body, string part, string name) => Text(Part(body, part)?.GetValue(name, StringComparison.OrdinalIgnoreCase));

        internal static string Text(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token is JContainer) return null;
            return token.Type == JTokenType.Date
                ? ((DateTime)token).ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
        }

        internal static string First(params string[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
    }

    public class TransactionStore
    {
        // The members of a transaction's details, as the callers of TSLClass.GetTransaction read them.
        // Each is taken from resultsFields, else transFields, else the top level of the stored body
        // (names compared without case, so resultsFields.UniqueTransID gives UniqueTransId).
        private static readonly string[] DetailFields =
        {
            "UniqueTransId", "TransactionReference", "AccountCardType", "AccountExpiryDate", "ApprovalNumberResult",
            "AuthCode", "MaskedAccount", "First6Digits", "BillingName", "DeviceBatchNumber", "DeviceIPAddress",
            "PaxGlobalUID", "CloverPaymentID"
        };

        private readonly object _lock = new object();
        private readonly List<StoredTransaction> _transactions = new List<StoredTransaction>();

        public StoredTransaction Begin(JObject body)
        {
            lock (_lock)
            {
                var begun = new StoredTransaction
                {
                    TransactionId = Guid.NewGuid(),
                    InitialDate = DateTime.UtcNow,
                    ReceivedDate = DateTime.UtcNow,
                    Body = body
                };
                // A short id of 10 hex digits, unique in the store, handed to the POS as its reference.
                do begun.ExternalTransactionId = Guid.NewGuid().ToString("N").Substring(0, 10);
                while (_transactions.Any(t => t.ExternalTransactionId == begun.ExternalTransactionId));
                _transactions.Add(begun);
                return begun;
            }
        }

        /// <summary>
        /// Stores an uploaded result under its TransactionId: a result for a known transaction (begun
        /// here, or uploaded before and now sent again) replaces that transaction's body and keeps its
        /// result Id; one for an id issued elsewhere (the client's local fallback) is added.
        /// </summary>
        public StoredTransaction SaveResult(JObject body)
        {
            lock (_lock)
            {
                Guid.TryParse(StoredTransaction.Text(body.GetValue("TransactionId", StringComparison.OrdinalIgnoreCase)), out var transactionId);
                var stored = transactionId == Guid.Empty ? null : _transactions.FirstOrDefault(t => t.TransactionId == transactionId);
                if (stored == null)
                {
                    stored = new StoredTransaction { TransactionId = transactionId == Guid.Empty ? Guid.NewGuid() : transactionId, InitialDate = DateTime.UtcNow };
                    _transactions.Add(stored);
                }
                stored.Body = body;
                stored.ReceivedDate = DateTime.UtcNow;
                stored.Id = stored.Id ?? Guid.NewGuid().ToString();
                stored.ExternalTransactionId = StoredTransaction.First(
                    StoredTransaction.Text(body.GetValue("ExternalTransactionId", StringComparison.OrdinalIgnoreCase)), stored.ExternalTransactionId);
                if (body.GetValue("InitialDate", StringComparison.OrdinalIgnoreCase) is JValue initial && initial.Type == JTokenType.Date && (DateTime)initial > DateTime.MinValue)
                    stored.InitialDate = ((DateTime)initial).ToUniversalTime();

                // An approved void marks the transaction it voided; an approved force records the
                // result Id of the transaction it completed. The original is named by the
                // transaction's OriginalUniqueTransRef, else its UniqueTransRef.
                var type = stored.TransactionType ?? "";
                if (stored.Approved && (type.IndexOf("Void", StringComparison.OrdinalIgnoreCase) >= 0 || type.IndexOf("Force", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    var original = Find(StoredTransaction.First(stored.TransValue("OriginalUniqueTransRef"), stored.TransValue("UniqueTransRef")), stored);
                    if (original != null && type.IndexOf("Void", StringComparison.OrdinalIgnoreCase) >= 0)
                        original.AdjustmentTypeId = 1;
                    else if (original != null)
                        stored.AdjustedTransactionResultId = original.Id;
                }
                return stored;
            }
        }

        /// <summary>The first stored result whose short id or processor reference is the reference.</summary>
        public StoredTransaction FindByReference(string reference)
        {
            lock (_lock) return Find(reference, null);
        }

        public StoredTransaction FindByResultId(string id)
        {
            lock (_lock) return _transactions.FirstOrDefault(t => t.Id != null && t.Id == id);
        }

        private StoredTransaction Find(string reference, StoredTransaction except)
        {
            if (string.IsNullOrWhiteSpace(reference)) return null;
            return _transactions.FirstOrDefault(t => t.Id != null && t != except &&
                (t.ExternalTransactionId == reference || t.ResultValue("UniqueTransID") == reference));
        }

        public JObject Details(StoredTransaction stored)
        {
            lock (_lock)
            {
                var details = new JObject
                {
                    ["TransactionResultId"] = stored.Id,
                    ["TransactionId"] = stored.TransactionId.ToString(),
                    ["ExternalTransactionId"] = stored.ExternalTransactionId,
                    ["InitialDate"] = stored.InitialDate,
                    ["TransactionType"] = stored.TransactionType,
                    ["AmountProcessed"] = stored.AmountProcessed,
                    ["ResultStatus"] = stored.Approved,
                    ["AdjustmentTypeId"] = stored.AdjustmentTypeId,
                    ["AdjustedTransactionResultId"] = stored.AdjustedTransactionResultId
                };
                foreach (var name in DetailFields)
                    details[name] = StoredTransaction.First(stored.ResultValue(name), stored.TransValue(name),
                        StoredTransaction.Text(stored.Body.GetValue(name, StringComparison.OrdinalIgnoreCase)));
                return details;
            }
        }

        /// <summary>
        /// The "Transactions" report: every stored result, oldest first, in Text, Csv or Json (the
        /// "OpenBatch" report: only those of the open batch, no date range). With a
        /// date range, only results from startDate to endDate, both read as local times at
        /// TimeZoneOffset hours from UTC (local = UTC + offset). The store keeps no computer-to-
        /// location map, so the location id only heads the report. Returns null and an error
        /// message when the report, format or dates are not known.
        /// </summary>
        public string Report(string locationId, string reportName, string format, string startDate, string endDate,
            string timeZoneOffset, out string contentType, out string error)
        {
            contentType = null;
            error = null;
            var openBatch = string.Equals(reportName, "OpenBatch", StringComparison.OrdinalIgnoreCase);
            if (!openBatch && !string.Equals(reportName, "Transactions", StringComparison.OrdinalIgnoreCase))
            {
                error = $"Report '{reportName}' not found. Known reports: Transactions, OpenBatch.";
                return null;
            }

            DateTime? from = null, to = null;
            if (!openBatch && (!string.IsNullOrWhiteSpace(startDate) || !string.IsNullOrWhiteSpace(endDate)))
            {
                int.TryParse(timeZoneOffset, NumberStyles.Integer, CultureInfo.InvariantCulture, out var offset);
                if (!TryParseDate(startDate, out var start) || !TryParseDate(endDate, out var end))
                {
                    error = $"Invalid date range '{startDate}' - '{endDate}'.";
                    return null;
                }
                from = DateTime.SpecifyKind(start.AddHours(-offset), DateTimeKind.Utc);
                to = DateTime.SpecifyKind(end.AddHours(-offset), DateTimeKind.Utc);
            }

            List<StoredTransaction> rows;
            lock (_lock)
            {
                // The open batch: approved, unvoided sales, returns and the like since the last
                // batch close this service was told of (the EI server begins a record for each).
                var closed = openBatch ? _transactions.Where(t => IsClose(t.TransactionType)).Select(t => (DateTime?)t.InitialDate).Max() : null;
                rows = _transactions.Where(t => t.Id != null && (openBatch
                        ? t.Approved && t.AdjustmentTypeId != 1 && !IsClose(t.TransactionType) && (t.TransactionType ?? "").IndexOf("Void", StringComparison.OrdinalIgnoreCase) < 0 && (closed == null || t.InitialDate > closed)
                        : from == null || (t.Date >= from && t.Date <= to)))
                    .OrderBy(t => t.Date).ToList();
            }

            switch ((format ?? "Text").ToLowerInvariant())
            {
                case "text":
                    contentType = "text/plain; charset=utf-8";
                    return TextReport(openBatch ? "Open batch report" : "Transactions report", locationId, from, to, rows);
                case "csv":
                    contentType = "text/csv; charset=utf-8";
                    return CsvReport(rows);
                case "json":
                    contentType = "application/json; charset=utf-8";
                    return JsonConvert.SerializeObject(new JObject
                    {
                        ["LocationId"] = locationId,
                        ["Transactions"] = new JArray(rows.Select(Details))
                    }, new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat });
                default:
                    error = $"Format '{format}' not supported. Use Text, Csv or Json.";
                    return null;
            }
        }

        private static bool TryParseDate(string text, out DateTime date)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }

        private static bool IsClose(string transactionType) => string.Equals(transactionType, "CloseBatch", StringComparison.OrdinalIgnoreCase);

        private static string TextReport(string title, string locationId, DateTime? from, DateTime? to, List<StoredTransaction> rows)
        {
            var text = new StringBuilder();
            text.AppendLine(title);
            text.AppendLine($"Location: {locationId}");
            text.AppendLine(from == null ? "Dates: all" : $"Dates (UTC): {from:yyyy-MM-dd HH:mm:ss} to {to:yyyy-MM-dd HH:mm:ss}");
            foreach (var t in rows)
                text.AppendLine(string.Join("  ", t.Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    (t.TransactionType ?? "").PadRight(14), t.Approved ? "Approved" : "Declined",
                    t.AmountProcessed.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(10),
                    t.ResultValue("MaskedAccount") ?? "", t.ResultValue("ApprovalNumberResult") ?? "", t.ExternalTransactionId ?? ""));
            var approved = rows.Where(t => t.Approved).ToList();
            text.AppendLine($"Transactions: {rows.Count}  Approved: {approved.Count}  Approved total: " +
                approved.Sum(t => t.AmountProcessed).ToString("0.00", CultureInfo.InvariantCulture));
            return text.ToString();
        }

        private static string CsvReport(List<StoredTransaction> rows)
        {
            var csv = new StringBuilder("Date,TransactionType,Result,AmountProcessed,MaskedAccount,ApprovalNumberResult,UniqueTransId,ExternalTransactionId\r\n");
            foreach (var t in rows)
                csv.Append(string.Join(",", new[]
                {
                    t.Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), t.TransactionType, t.Approved ? "Approved" : "Declined",
                    t.AmountProcessed.ToString("0.00", CultureInfo.InvariantCulture), t.ResultValue("MaskedAccount"),
                    t.ResultValue("ApprovalNumberResult"), t.ResultValue("UniqueTransID"), t.ExternalTransactionId
                }.Select(Csv))).Append("\r\n");
            return csv.ToString();
        }

        private static string Csv(string value)
        {
            value = value ?? "";
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
