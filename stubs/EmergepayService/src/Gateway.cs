// Stand-in for the Emergepay REST gateway (not the real service): checks and answers the transaction
// bodies 012_EmergepayIntegration sends, from and into an in-memory store.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EmergepayService
{
    /// <summary>
    /// Answers one transaction request and records it. Ops gives each operation its HTTP method,
    /// field wrapper, kind and transaction type. Run, holding a lock on the store, takes a refusal
    /// already decided or calls Process, then stores the call with its status, marked approved only
    /// on a 200. Process checks fields by kind and returns their errors as a 400 grouped under the
    /// wrapper. Token and void calls find the latest approved record with the same oid and
    /// uniqueTransId, and a void marks that record voided. An approval gets a new uniqueTransId and
    /// a transactionResponse without null fields.
    /// </summary>
    internal sealed class Reply
    {
        public int Status { get; set; }
        public JObject Body { get; set; }
        public StoredTransaction Transaction { get; set; }

        public static Reply Error(int status, string message) =>
            new Reply { Status = status, Body = new JObject { ["message"] = message } };

        /// <summary>A 400 the client shows as "{userMessage} - [ field, ... ]": errors are grouped under the body's wrapper.</summary>
        public static Reply Invalid(string userMessage, string group, IDictionary<string, string> fields)
        {
            var byField = new JObject();
            foreach (var f in fields) byField[f.Key] = new JArray(f.Value);
            var body = new JObject { ["message"] = userMessage, ["userMessage"] = userMessage };
            if (fields.Count > 0) body["errors"] = new JObject { [group] = byField };
            return new Reply { Status = 400, Body = body };
        }
    }

    internal sealed class Gateway
    {
        private enum Kind { Card, Token, Void, Tokenize, Share }

        private sealed class Op
        {
            public Op(string method, string group, Kind kind, string type) { Method = method; Group = group; Kind = kind; Type = type; }
            public string Method { get; }
            /// <summary>The object the fields are wrapped in; null when they stand at the top level.</summary>
            public string Group { get; }
            public Kind Kind { get; }
            public string Type { get; }
        }

        private static readonly Dictionary<string, Op> Ops = new Dictionary<string, Op>
        {
            ["sale"] = new Op("PUT", "transactionData", Kind.Card, "Sale"),
            ["authorization"] = new Op("PUT", "transactionData", Kind.Card, "Authorization"),
            ["refund"] = new Op("PUT", "transactionData", Kind.Card, "Refund"),
            ["tokenizedPayment"] = new Op("PUT", "transactionData", Kind.Token, "Sale"),
            ["tokenizedAuth"] = new Op("PUT", "transactionData", Kind.Token, "Authorization"),
            ["tokenizedRefund"] = new Op("PUT", "transactionData", Kind.Token, "Refund"),
            ["tokenizedForce"] = new Op("PUT", "transactionData", Kind.Token, "Force"),
            ["void"] = new Op("PUT", "transactionData", Kind.Void, "Void"),
            ["tokenize"] = new Op("PUT", "accountData", Kind.Tokenize, "Tokenize"),
            ["tokenSharing"] = new Op("POST", null, Kind.Share, "TokenSharing"),
        };

        private const string Invalid = "The request is invalid.";
        private const int BatchNumber = 1; // no batch is ever closed here, so every transaction stays in the first one

        private readonly List<StoredTransaction> _store = new List<StoredTransaction>();
        private readonly Random _random = new Random();

        public static string MethodOf(string op) => Ops.TryGetValue(op, out var o) ? o.Method : null;

        public IReadOnlyList<StoredTransaction> Snapshot()
        {
            lock (_store) return _store.ToList();
        }

        /// <summary>Answers one request (or takes the refusal already decided) and keeps it in the store.</summary>
        public Reply Run(string oid, string op, string body, JObject json, Reply refused)
        {
            lock (_store)
            {
                var reply = refused ?? Process(oid, Ops[op], json);
                var t = reply.Transaction ?? new StoredTransaction();
                t.Received = DateTime.Now;
                t.Oid = oid;
                t.Operation = op;
                t.RequestJson = body;
                t.StatusCode = reply.Status;
                t.Approved = reply.Status == 200;
                t.ResultMessage = (string)(reply.Body["transactionResponse"]?["resultMessage"] ?? reply.Body["userMessage"] ?? reply.Body["message"]);
                _store.Add(t);
                return reply;
            }
        }

        private Reply Process(string oid, Op op, JObject json)
        {
            var group = op.Group ?? "transactionData";
            var data = op.Group == null ? json : json[op.Group] as JObject;
            var errors = new Dictionary<string, string>();
            if (data == null)
                return Reply.Invalid(Invalid, group, new Dictionary<string, string> { [op.Group] = "The " + op.Group + " object is required." });

            var t = new StoredTransaction
            {
                TransactionType = op.Type,
                ExternalTransactionId = Text(data, "externalTransactionId"),
                TransactionReference = Text(data, "transactionReference"),
                Cashier = Text(data, "cashierId"),
                BillingName = Text(data, "billingName"),
            };
            var id = Text(data, "uniqueTransId");
            StoredTransaction original = null;

            switch (op.Kind)
            {
                case Kind.Card:
                case Kind.Token:
                    t.Amount = Money(data, "amount", true, errors);
                    t.TipAmount = Money(data, "tipAmount", false, errors);
                    t.TaxAmount = Money(data, "taxAmount", false, errors);
                    if (op.Kind == Kind.Card) ReadCard(data, t, errors);
                    else if (string.IsNullOrEmpty(id)) errors["uniqueTransId"] = "The uniqueTransId field is required.";
                    if (errors.Count > 0) return Reply.Invalid(Invalid, group, errors);
                    if (op.Kind == Kind.Token)
                    {
                        // A token is any approved record holding a card: a tokenize/tokenSharing result or a payment.
                        original = _store.LastOrDefault(s => s.Approved && s.Oid == oid && s.UniqueTransId == id && s.TransactionType != "Void");
                        if (original == null)
                            return Reply.Invalid("Card token does not exist.", group, new Dictionary<string, string>());
                        CopyCard(original, t);
                    }
                    t.AmountProcessed = t.Amount + t.TipAmount + t.TaxAmount;
                    break;

                case Kind.Void:
                    if (string.IsNullOrEmpty(id))
                        return Reply.Invalid(Invalid, group, new Dictionary<string, string> { ["uniqueTransId"] = "The uniqueTransId field is required." });
                    original = _store.LastOrDefault(s => s.Approved && s.Oid == oid && s.UniqueTransId == id && !s.IsToken && s.TransactionType != "Void");
                    if (original == null)
                        return Reply.Invalid("The original transaction was not found.", group, new Dictionary<string, string> { ["uniqueTransId"] = "No transaction has the id " + id + "." });
                    if (original.Voided)
                        return Reply.Invalid("The transaction has already been voided.", group, new Dictionary<string, string> { ["uniqueTransId"] = "The transaction " + id + " is already voided." });
                    original.Voided = true;
                    CopyCard(original, t);
                    t.Amount = original.Amount;
                    t.TipAmount = original.TipAmount;
                    t.TaxAmount = original.TaxAmount;
                    t.AmountProcessed = original.AmountProcessed;
                    t.BillingName = original.BillingName;
                    t.TransactionReference = original.TransactionReference;
                    break;

                case Kind.Tokenize:
                    ReadCard(data, t, errors);
                    if (errors.Count > 0) return Reply.Invalid(Invalid, group, errors);
                    t.IsToken = true;
                    break;

                case Kind.Share:
                    if (string.IsNullOrEmpty(Text(data, "token"))) errors["token"] = "The token field is required.";
                    var expiry = Text(data, "cardExpirationDate");
                    if (expiry != null) t.AccountExpiryDate = Expiry(expiry, errors);
                    if (errors.Count > 0) return Reply.Invalid(Invalid, group, errors);
                    t.AccountCardType = Text(data, "cardBrand");
                    t.IsToken = true;
                    break;
            }

            t.OriginalUniqueTransId = original?.UniqueTransId;
            t.UniqueTransId = Guid.NewGuid().ToString("N");
            var payment = op.Kind == Kind.Card || op.Kind == Kind.Token;
            var response = new JObject
            {
                ["uniqueTransId"] = t.UniqueTransId,
                ["resultStatus"] = true,
                ["resultMessage"] = "Approved",
                ["transactionType"] = t.TransactionType,
                ["externalTransactionId"] = t.ExternalTransactionId,
                ["transactionReference"] = t.TransactionReference,
                ["cashier"] = t.Cashier,
                ["billingName"] = t.BillingName,
                ["maskedAccount"] = t.MaskedAccount,
                ["accountCardType"] = t.AccountCardType,
                ["accountExpiryDate"] = t.AccountExpiryDate,
                ["accountEntryMethod"] = op.Kind == Kind.Void ? null : op.Kind == Kind.Card || op.Kind == Kind.Tokenize ? "Keyed" : "Token",
            };
            if (payment || op.Kind == Kind.Void)
            {
                response["batchNumber"] = BatchNumber.ToString(CultureInfo.InvariantCulture);
                response["amount"] = Format(t.Amount);
                response["amountTipped"] = Format(t.TipAmount);
                response["amountProcessed"] = Format(t.AmountProcessed);
            }
            if (payment) response["approvalNumberResult"] = _random.Next(0, 1000000).ToString("000000", CultureInfo.InvariantCulture);
            if (payment && Text(data, "cardSecurityCode") != null)
            {
                response["cvvResponseCode"] = "M";
                response["cvvResponseText"] = "CVV2 match";
            }
            var zip = Text(data, "billingPostalCode");
            if (payment && (zip != null || Text(data, "billingAddress") != null))
            {
                response["avsResponseCode"] = zip == null ? "A" : Text(data, "billingAddress") == null ? "Z" : "Y";
                response["avsResponseText"] = zip == null ? "Address matches, postal code not checked" : Text(data, "billingAddress") == null ? "Postal code matches, address not checked" : "Address and postal code match";
            }
            foreach (var empty in response.Properties().Where(p => (p.Value as JValue)?.Value == null).ToList()) empty.Remove();
            return new Reply { Status = 200, Body = new JObject { ["transactionResponse"] = response }, Transaction = t };
        }

        private static void CopyCard(StoredTransaction from, StoredTransaction to)
        {
            to.MaskedAccount = from.MaskedAccount;
            to.AccountCardType = from.AccountCardType;
            to.AccountExpiryDate = from.AccountExpiryDate;
        }

        private static void ReadCard(JObject data, StoredTransaction t, IDictionary<string, string> errors)
        {
            var number = Text(data, "cardNumber");
            if (number == null) errors["cardNumber"] = "The cardNumber field is required.";
            else if (number.Length < 12 || number.Length > 19 || !number.All(char.IsDigit) || !Luhn(number)) errors["cardNumber"] = "The card number is not valid.";
            else
            {
                t.MaskedAccount = new string('*', number.Length - 4) + number.Substring(number.Length - 4);
                t.AccountCardType = Brand(number);
            }

            var expiry = Text(data, "cardExpirationDate");
            if (expiry == null) errors["cardExpirationDate"] = "The cardExpirationDate field is required.";
            else t.AccountExpiryDate = Expiry(expiry, errors);

            var cvv = Text(data, "cardSecurityCode");
            if (cvv != null && (cvv.Length < 3 || cvv.Length > 4 || !cvv.All(char.IsDigit))) errors["cardSecurityCode"] = "The card security code is not valid.";
        }

        /// <summary>"MM-YY" (as the client sends it) to MMYY; an expired or malformed date is an error.</summary>
        private static string Expiry(string value, IDictionary<string, string> errors)
        {
            var digits = value.Replace("-", "");
            if (digits.Length != 4 || !digits.All(char.IsDigit) || !int.TryParse(digits.Substring(0, 2), out var month) || month < 1 || month > 12)
            {
                errors["cardExpirationDate"] = "The expiration date must be MM-YY.";
                return null;
            }
            var endOfMonth = new DateTime(2000 + int.Parse(digits.Substring(2, 2)), month, 1).AddMonths(1);
            if (endOfMonth <= DateTime.Today) errors["cardExpirationDate"] = "The card is expired.";
            return digits;
        }

        private static decimal Money(JObject data, string name, bool required, IDictionary<string, string> errors)
        {
            var text = Text(data, name);
            if (text == null)
            {
                if (required) errors[name] = "The " + name + " field is required.";
                return 0m;
            }
            if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value) || (required && value <= 0m))
            {
                errors[name] = "The " + name + " must be a positive amount like 12.34.";
                return 0m;
            }
            return value;
        }

        private static string Text(JObject data, string name)
        {
            var token = data[name];
            if (token == null || token.Type == JTokenType.Null) return null;
            var text = token.Type == JTokenType.Float || token.Type == JTokenType.Integer
                ? ((IFormattable)((JValue)token).Value).ToString(null, CultureInfo.InvariantCulture)
                : token.ToString();
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }

        private static string Format(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

        private static bool Luhn(string number)
        {
            var sum = 0;
            for (var i = 0; i < number.Length; i++)
            {
                var d = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
                sum += d;
            }
            return sum % 10 == 0;
        }

        private static string Brand(string number)
        {
            var two = int.Parse(number.Substring(0, 2));
            var four = int.Parse(number.Substring(0, 4));
            if (number[0] == '4') return "Visa";
            if ((two >= 51 && two <= 55) || (four >= 2221 && four <= 2720)) return "MasterCard";
            if (two == 34 || two == 37) return "Amex";
            if (number.StartsWith("6011") || two == 65 || (four >= 6440 && four <= 6499)) return "Discover";
            return "Other";
        }
    }
}
