// Stand-in for the serverless gift-card service (not the real service): the in-memory cards and
// transactions, changed by each request ServerlessGiftIntegration.ServerlessGift sends.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ServerlessGiftService
{
    /// <summary>An answer in the client's shape: { success, message, balance, amount, transactionId, approvalCode }.</summary>
    internal sealed class Reply
    {
        public int Status { get; set; } = 200;
        public JObject Body { get; set; }

        public static Reply Refused(int status, string message, decimal? balance = null)
        {
            var body = new JObject { ["success"] = false, ["message"] = message };
            if (balance.HasValue) body["balance"] = balance.Value;
            return new Reply { Status = status, Body = body };
        }

        public static Reply Approved(string message, decimal balance, decimal amount, string transactionId, string approvalCode) =>
            new Reply
            {
                Body = new JObject
                {
                    ["success"] = true, ["message"] = message, ["balance"] = balance, ["amount"] = amount,
                    ["transactionId"] = transactionId ?? "", ["approvalCode"] = approvalCode ?? "",
                }
            };
    }

    internal sealed class GiftStore
    {
        private sealed class Transaction
        {
            public string CardNumber;
            /// <summary>What the transaction did to the balance: + for add value, - for redeem.</summary>
            public decimal Change;
            public bool Voided;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, decimal> _balances = new Dictionary<string, decimal>();
        private readonly Dictionary<string, Transaction> _transactions = new Dictionary<string, Transaction>();
        private int _lastId;

        /// <summary>The card's balance; null for a card never given value.</summary>
        public decimal? BalanceOf(string cardNumber)
        {
            lock (_lock) return _balances.TryGetValue(cardNumber, out var b) ? b : (decimal?)null;
        }

        public Reply Run(string operation, JObject body)
        {
            lock (_lock)
            {
                switch (operation)
                {
                    case "balance": return Balance(Text(body, "cardNumber"));
                    case "addvalue": return Change(Text(body, "cardNumber"), Amount(body), +1);
                    case "redeem": return Change(Text(body, "cardNumber"), Amount(body), -1);
                    case "void": return Void(Text(body, "transactionId"));
                    default: return Reply.Refused(404, "Unknown operation '" + operation + "'.");
                }
            }
        }

        private Reply Balance(string cardNumber)
        {
            if (cardNumber == "") return Reply.Refused(400, "cardNumber is required.");
            if (!_balances.TryGetValue(cardNumber, out var balance)) return Reply.Refused(200, "Card not found.");
            return Reply.Approved("Balance inquiry", balance, 0m, "", "");
        }

        /// <summary>Add value (activating an unknown card) with sign +1, redeem with -1.</summary>
        private Reply Change(string cardNumber, decimal? amount, int sign)
        {
            if (cardNumber == "") return Reply.Refused(400, "cardNumber is required.");
            if (amount == null || amount <= 0m) return Reply.Refused(400, "amount must be a number above zero.");
            var known = _balances.TryGetValue(cardNumber, out var balance);
            if (sign < 0 && !known) return Reply.Refused(200, "Card not found.");
            if (sign < 0 && balance < amount.Value) return Reply.Refused(200, "Insufficient funds.", balance);
            balance += sign * amount.Value;
            _balances[cardNumber] = balance;
            var id = Record(cardNumber, sign * amount.Value);
            return Reply.Approved(sign > 0 ? (known ? "Value added" : "Card activated") : "Redeemed", balance, amount.Value, id, ApprovalCode(id));
        }

        private Reply Void(string transactionId)
        {
            if (transactionId == "") return Reply.Refused(400, "transactionId is required.");
            if (!_transactions.TryGetValue(transactionId, out var original) || original.Change == 0m)
                return Reply.Refused(200, "No redeem or add value has that transactionId.");
            if (original.Voided) return Reply.Refused(200, "Transaction already voided.");
            var balance = _balances[original.CardNumber];
            if (balance < original.Change) return Reply.Refused(200, "Insufficient funds.", balance);
            balance -= original.Change;
            _balances[original.CardNumber] = balance;
            original.Voided = true;
            var id = Record(original.CardNumber, 0m);
            return Reply.Approved("Voided", balance, Math.Abs(original.Change), id, ApprovalCode(id));
        }

        private string Record(string cardNumber, decimal change)
        {
            var id = (++_lastId).ToString("D8", CultureInfo.InvariantCulture);
            _transactions[id] = new Transaction { CardNumber = cardNumber, Change = change };
            return id;
        }

        private static string ApprovalCode(string id) => "G" + id.Substring(id.Length - 5);

        private static string Text(JObject body, string name) => ((string)body[name] ?? "").Trim();

        private static decimal? Amount(JObject body)
        {
            var token = body["amount"];
            if (token == null || token.Type == JTokenType.Null) return null;
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) return token.Value<decimal>();
            return decimal.TryParse((string)token, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : (decimal?)null;
        }
    }
}
