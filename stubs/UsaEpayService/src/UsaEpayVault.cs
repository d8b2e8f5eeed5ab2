// Stand-in for the USAePay customer-vault and transaction web service (not the real service).
// The EI server loads it as its IUsaEpayService plug-in:
//     BritetecHal.LoadService("UsaEpayService.dll", "UsaEpayService.UsaEpayVault")
// It keeps customers, their saved payment methods, transactions and saved-card tokens in memory
// (static, per process, one store per source key) and works its answers out from the requests.
// A refused call (no source key, unknown customer or method, bad card or account data) throws a
// SoapHeaderException, the fault the EI server's screens catch; a transaction that cannot run
// (unknown reference number, unknown command, no amount) answers ResultCode "E".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.Services.Protocols;
using ZalraVex.Interface.UsaEpay;

namespace UsaEpayService
{
    public class UsaEpayVault : IUsaEpayService
    {
        private Account _account;

        public void Connect(string sourceKey, string pin, bool testMode)
        {
            if (string.IsNullOrWhiteSpace(sourceKey)) throw Fault("Specified source key not found.");
            // The pin is never read and any non-blank source key opens a vault, creating an empty
            // one the first time it is seen, unlike USAePay, which refuses a source key it does
            // not know and, when the key has a pin, checks the pin hash sent with the key.
            lock (Account.Gate) _account = Account.For(sourceKey.Trim(), testMode);
        }

        public CustomerObject getCustomer(string custNum)
        {
            lock (Account.Gate) return Shown(Connected().Customer(custNum));
        }

        public bool deleteCustomer(string custNum)
        {
            lock (Account.Gate)
            {
                var account = Connected();
                account.Customer(custNum);
                return account.Customers.Remove(custNum);
            }
        }

        public bool quickUpdateCustomer(string custNum, FieldValue[] fields)
        {
            lock (Account.Gate)
            {
                var record = Connected().Customer(custNum);
                foreach (var field in fields ?? new FieldValue[0])
                    SetField(record, field.Field, field.Value);
                return true;
            }
        }

        public string addCustomerPaymentMethod(string custNum, PaymentMethod paymentMethod, bool makeDefault, bool verify)
        {
            lock (Account.Gate)
            {
                var record = Connected().Customer(custNum);
                var method = Copy(paymentMethod);
                if (string.IsNullOrEmpty(method.MethodType))
                    method.MethodType = string.IsNullOrEmpty(method.Account) ? "CreditCard" : "ACH";
                CheckMethod(method, verify);
                method.MethodID = Account.NextNumber();
                record.Methods.Add(method);
                if (makeDefault || record.Methods.Count == 1) MakeDefault(record, method);
                else Sort(record);
                return method.MethodID;
            }
        }

        public bool updateCustomerPaymentMethod(PaymentMethod paymentMethod, bool verify)
        {
            lock (Account.Gate)
            {
                var account = Connected();
                var record = account.Customers.Values.FirstOrDefault(c => c.Methods.Any(m => m.MethodID == paymentMethod?.MethodID));
                if (record == null) throw Fault("Payment method " + paymentMethod?.MethodID + " not found.");
                var stored = record.Methods.First(m => m.MethodID == paymentMethod.MethodID);
                var updated = Copy(stored);
                // Masked numbers come back as the vault showed them: those keep the stored number.
                foreach (var property in typeof(PaymentMethod).GetProperties())
                {
                    var value = (string)property.GetValue(paymentMethod);
                    if (value == null || property.Name == nameof(PaymentMethod.MethodID) || property.Name == nameof(PaymentMethod.SecondarySort)) continue;
                    if ((property.Name == nameof(PaymentMethod.CardNumber) || property.Name == nameof(PaymentMethod.Account)) && Cards.IsMasked(value)) continue;
                    property.SetValue(updated, value);
                }
                CheckMethod(updated, verify);
                record.Methods[record.Methods.IndexOf(stored)] = updated;
                if (paymentMethod.SecondarySort == "0") MakeDefault(record, updated);
                else Sort(record);
                return true;
            }
        }

        public bool deleteCustomerPaymentMethod(string custNum, string methodId)
        {
            lock (Account.Gate)
            {
                var record = Connected().Customer(custNum);
                var method = Method(record, methodId);
                record.Methods.Remove(method);
                Sort(record);
                return true;
            }
        }

        public TransactionResponse runCustomerTransaction(string custNum, string methodId, CustomerTransactionRequest request)
        {
            lock (Account.Gate)
            {
                var account = Connected();
                var record = account.Customer(custNum);
                // Method "0" or none charges the customer's default method.
                var method = string.IsNullOrEmpty(methodId) || methodId == "0"
                    ? record.Methods.FirstOrDefault() ?? throw Fault("Customer " + custNum + " has no payment method.")
                    : Method(record, methodId);
                var details = request?.Details ?? new TransactionDetail();
                var sent = Record(account, request?.Command, details);
                sent.CustNum = custNum;
                sent.MethodID = method.MethodID;
                var isAch = !string.IsNullOrEmpty(method.Account);
                sent.Account = Cards.Mask(isAch ? method.Account : method.CardNumber);
                var kind = Kind(request?.Command);
                if (kind == null) return Answer(sent, "E", "Unknown command " + request?.Command);
                if (kind == "void" || kind == "refund" || kind == "capture") return RunOnOriginal(account, sent, kind, details);
                if (isAch != kind.StartsWith("check"))
                    return Answer(sent, "E", isAch ? "A bank account cannot run " + request?.Command : "A card cannot run " + request?.Command);
                if (!isAch && Cards.IsExpired(method.CardExpiration)) return Answer(sent, "D", "Card expired");
                var response = Approve(sent);
                if (!isAch) Verify(response, method.AvsStreet, method.AvsZip, method.CardCode);
                return response;
            }
        }

        public TransactionResponse runTransaction(string command, CreditCardData card, TransactionDetail details)
        {
            lock (Account.Gate)
            {
                var account = Connected();
                details = details ?? new TransactionDetail();
                var sent = Record(account, command, details);
                var kind = Kind(command);
                if (kind == null) return Answer(sent, "E", "Unknown command " + command);
                if (kind == "void" || kind == "refund" || kind == "capture") return RunOnOriginal(account, sent, kind, details);
                if (kind.StartsWith("check")) return Answer(sent, "E", "No bank account given for " + command);
                // A saved card's reference stands for the card it was saved from.
                if (card?.CardNumber != null && account.Tokens.TryGetValue(card.CardNumber, out var saved))
                    card = new CreditCardData { CardNumber = saved.CardNumber, CardExpiration = saved.CardExpiration, CardCode = card.CardCode ?? saved.CardCode, AvsStreet = card.AvsStreet ?? saved.AvsStreet, AvsZip = card.AvsZip ?? saved.AvsZip, CardHolder = card.CardHolder ?? saved.CardHolder };
                sent.Account = Cards.Mask(card?.CardNumber);
                if (!Cards.IsValidNumber(card?.CardNumber)) return Answer(sent, "E", "Invalid card number");
                var expiration = Cards.NormalizeExpiration(card.CardExpiration);
                if (expiration == null) return Answer(sent, "E", "Invalid expiration date");
                if (Cards.IsExpired(expiration)) return Answer(sent, "D", "Card expired");
                return Verify(Approve(sent), card.AvsStreet, card.AvsZip, card.CardCode);
            }
        }

        public TransactionResponse runCheckTransaction(string command, CheckData check, TransactionDetail details)
        {
            lock (Account.Gate)
            {
                var account = Connected();
                var sent = Record(account, command, details ?? new TransactionDetail());
                sent.Account = Cards.Mask(check?.Account);
                var kind = Kind(command);
                if (kind != "check:sale" && kind != "check:credit") return Answer(sent, "E", "Unknown check command " + command);
                if (string.IsNullOrEmpty(check?.Account) || !check.Account.All(char.IsDigit)) return Answer(sent, "E", "Invalid account number");
                if (!Cards.IsValidRouting(check.Routing)) return Answer(sent, "E", "Invalid routing number");
                return Approve(sent);
            }
        }

        public CreditCardToken saveCard(CreditCardData card)
        {
            lock (Account.Gate)
            {
                var account = Connected();
                if (!Cards.IsValidNumber(card?.CardNumber)) throw Fault("Invalid card number.");
                var expiration = Cards.NormalizeExpiration(card.CardExpiration);
                if (expiration == null) throw Fault("Invalid expiration date.");
                if (Cards.IsExpired(expiration)) throw Fault("Card expired.");
                var number = Account.NextNumber().PadLeft(16, '0');
                var cardRef = string.Join("-", Enumerable.Range(0, 4).Select(i => number.Substring(i * 4, 4)));
                account.Tokens[cardRef] = new CreditCardData { CardNumber = card.CardNumber, CardExpiration = expiration, CardCode = card.CardCode, AvsStreet = card.AvsStreet, AvsZip = card.AvsZip, CardHolder = card.CardHolder };
                return new CreditCardToken { CardRef = cardRef, CardType = Cards.TypeOf(card.CardNumber), CardNumber = Cards.Mask(card.CardNumber), CardExpiration = expiration };
            }
        }

        /// <summary>
        /// Puts a customer into the vault of a source key, as the merchant's own vault would hold
        /// it, and returns its customer number. Its payment methods go in as added ones (the
        /// first becomes the default).
        /// </summary>
        public static string AddCustomer(string sourceKey, bool testMode, CustomerObject customer)
        {
            lock (Account.Gate)
            {
                var account = Account.For(sourceKey, testMode);
                var record = new CustomerRecord { Customer = Shown(new CustomerRecord { Customer = customer ?? new CustomerObject() }) };
                record.Customer.CustNum = Account.NextNumber();
                account.Customers[record.Customer.CustNum] = record;
                var service = new UsaEpayVault { _account = account };
                foreach (var method in customer?.PaymentMethods ?? new PaymentMethod[0])
                    service.addCustomerPaymentMethod(record.Customer.CustNum, method, false, false);
                return record.Customer.CustNum;
            }
        }

        /// <summary>Every transaction a source key's vault was sent, in order.</summary>
        public static IList<SentTransaction> Transactions(string sourceKey, bool testMode)
        {
            lock (Account.Gate) return Account.For(sourceKey, testMode).Transactions.ToList();
        }

        internal static SoapHeaderException Fault(string message) => new SoapHeaderException(message, SoapException.ClientFaultCode);

        private Account Connected() => _account ?? throw Fault("Not connected: no source key given.");

        /// <summary>cc:sale, cc:authonly, cc:credit, cc:void, cc:refund, cc:capture, check (check:sale) or check:credit, with or without the cc: prefix; null when unknown.</summary>
        private static string Kind(string command)
        {
            var c = (command ?? string.Empty).Trim().ToLowerInvariant();
            if (c.StartsWith("cc:")) c = c.Substring(3);
            switch (c)
            {
                case "": case "sale": return "sale";
                case "authonly": return "authonly";
                case "credit": return "credit";
                case "void": case "check:void": return "void";
                case "refund": case "check:refund": return "refund";
                case "capture": return "capture";
                case "check": case "check:sale": case "checksale": return "check:sale";
                case "checkcredit": case "check:credit": return "check:credit";
                default: return null;
            }
        }

        private static SentTransaction Record(Account account, string command, TransactionDetail details)
        {
            var sent = new SentTransaction
            {
                RefNum = Account.NextNumber(),
                Command = command,
                Amount = details.Amount,
                OriginalRefNum = details.RefNum,
                Description = details.Description,
                Invoice = details.Invoice
            };
            account.Transactions.Add(sent);
            return sent;
        }

        private static TransactionResponse Approve(SentTransaction sent)
        {
            // Any positive amount is approved, with an auth code built from the reference number,
            // whereas USAePay sends the charge on to the card processor, which can decline it.
            if (sent.Amount <= 0) return Answer(sent, "E", "Amount required");
            sent.AuthCode = "A" + sent.RefNum.PadLeft(5, '0');
            return Answer(sent, "A", "Approved");
        }

        /// <summary>A void, refund or capture of an earlier approved transaction named by RefNum.</summary>
        private static TransactionResponse RunOnOriginal(Account account, SentTransaction sent, string kind, TransactionDetail details)
        {
            var original = account.Transaction(details.RefNum);
            if (original == null || original.ResultCode != "A" || Kind(original.Command) == "void" || Kind(original.Command) == "refund")
                return Answer(sent, "E", "Transaction " + details.RefNum + " not found");
            sent.CustNum = original.CustNum;
            sent.MethodID = original.MethodID;
            sent.Account = original.Account;
            if (original.Voided) return Answer(sent, "E", "Transaction " + details.RefNum + " already voided");
            var originalKind = Kind(original.Command);
            switch (kind)
            {
                case "void":
                    sent.Amount = original.Amount - original.Refunded;
                    original.Voided = true;
                    sent.AuthCode = original.AuthCode;
                    return Answer(sent, "A", "Approved");
                case "capture":
                    if (originalKind != "authonly" || original.Captured) return Answer(sent, "E", "Transaction " + details.RefNum + " cannot be captured");
                    if (sent.Amount <= 0) sent.Amount = original.Amount;
                    if (sent.Amount > original.Amount) return Answer(sent, "E", "Capture amount exceeds the authorized amount");
                    original.Captured = true;
                    original.Amount = sent.Amount;
                    sent.AuthCode = original.AuthCode;
                    return Answer(sent, "A", "Approved");
                default:
                    if (originalKind == "credit" || originalKind == "check:credit" || (originalKind == "authonly" && !original.Captured))
                        return Answer(sent, "E", "Transaction " + details.RefNum + " cannot be refunded");
                    var left = original.Amount - original.Refunded;
                    if (sent.Amount <= 0) sent.Amount = left;
                    if (sent.Amount > left) return Answer(sent, "E", "Refund amount exceeds the amount left on the transaction");
                    original.Refunded += sent.Amount;
                    return Approve(sent);
            }
        }

        private static TransactionResponse Answer(SentTransaction sent, string resultCode, string message)
        {
            sent.ResultCode = resultCode;
            sent.Error = message;
            return new TransactionResponse
            {
                ResultCode = resultCode,
                Result = resultCode == "A" ? "Approved" : resultCode == "D" ? "Declined" : "Error",
                Error = message,
                RefNum = sent.RefNum,
                AuthCode = sent.AuthCode ?? string.Empty
            };
        }

        /// <summary>Address and card-code results from what was given (nothing to compare it with, so what is given matches).</summary>
        private static TransactionResponse Verify(TransactionResponse response, string street, string zip, string cardCode)
        {
            if (response.ResultCode != "A") return response;
            var hasStreet = !string.IsNullOrWhiteSpace(street);
            var hasZip = !string.IsNullOrWhiteSpace(zip);
            if (hasStreet && hasZip) { response.AvsResultCode = "YYY"; response.AvsResult = "Address: Match & 5 Digit Zip: Match"; }
            else if (hasZip) { response.AvsResultCode = "NYZ"; response.AvsResult = "Address: No Match & 5 Digit Zip: Match"; }
            else if (hasStreet) { response.AvsResultCode = "YNA"; response.AvsResult = "Address: Match & 5 Digit Zip: No Match"; }
            else { response.AvsResultCode = "XXU"; response.AvsResult = "Address Information not verified"; }
            if (string.IsNullOrWhiteSpace(cardCode)) { response.CardCodeResultCode = "P"; response.CardCodeResult = "Not Processed"; }
            else { response.CardCodeResultCode = "M"; response.CardCodeResult = "Match"; }
            return response;
        }

        /// <summary>Refuses a card with a bad number or expiration (an expired one when verifying) and an account with a bad routing number.</summary>
        private static void CheckMethod(PaymentMethod method, bool verify)
        {
            if (!string.IsNullOrEmpty(method.Account) || string.Equals(method.MethodType, "ACH", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(method.Account) || !method.Account.All(char.IsDigit)) throw Fault("Invalid account number.");
                if (!Cards.IsValidRouting(method.Routing)) throw Fault("Invalid routing number.");
                return;
            }
            if (!Cards.IsValidNumber(method.CardNumber)) throw Fault("Invalid card number.");
            method.CardExpiration = Cards.NormalizeExpiration(method.CardExpiration) ?? throw Fault("Invalid expiration date.");
            if (verify && Cards.IsExpired(method.CardExpiration)) throw Fault("Card declined: expired.");
            method.CardType = Cards.TypeOf(method.CardNumber);
        }

        private static PaymentMethod Method(CustomerRecord record, string methodId) =>
            record.Methods.FirstOrDefault(m => m.MethodID == methodId)
            ?? throw Fault("Payment method " + methodId + " not found for customer " + record.Customer.CustNum + ".");

        private static void MakeDefault(CustomerRecord record, PaymentMethod method)
        {
            record.Methods.Remove(method);
            record.Methods.Insert(0, method);
            Sort(record);
        }

        /// <summary>Numbers the methods in order; SecondarySort "0" is the default (the first).</summary>
        private static void Sort(CustomerRecord record)
        {
            for (var i = 0; i < record.Methods.Count; i++) record.Methods[i].SecondarySort = i.ToString(CultureInfo.InvariantCulture);
        }

        private static void SetField(CustomerRecord record, string name, string value)
        {
            var customer = record.Customer;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            object target = customer;
            var property = typeof(CustomerObject).GetProperty(name ?? string.Empty, flags);
            if (property == null || property.Name == nameof(CustomerObject.CustNum) || property.Name == nameof(CustomerObject.PaymentMethods) || property.Name == nameof(CustomerObject.BillingAddress))
            {
                property = typeof(Address).GetProperty(name ?? string.Empty, flags);
                target = customer.BillingAddress;
            }
            if (property == null)
            {
                record.OtherFields[name ?? string.Empty] = value;
                return;
            }
            if (property.PropertyType == typeof(string)) property.SetValue(target, value);
            else if (property.PropertyType == typeof(bool))
                property.SetValue(target, bool.TryParse(value, out var flag) ? flag : value == "1" || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase));
            else if (decimal.TryParse((value ?? string.Empty).Replace("$", string.Empty), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
                property.SetValue(target, amount);
            else throw Fault("Invalid value for " + name + ": " + value);
        }

        /// <summary>A copy of the record as the vault shows it: numbers masked, the default method first.</summary>
        private static CustomerObject Shown(CustomerRecord record)
        {
            var c = record.Customer;
            var a = c.BillingAddress ?? new Address();
            return new CustomerObject
            {
                CustNum = c.CustNum, CustomerID = c.CustomerID, Enabled = c.Enabled, Schedule = c.Schedule, Amount = c.Amount,
                Description = c.Description, SendReceipt = c.SendReceipt, NumLeft = c.NumLeft, Next = c.Next,
                BillingAddress = new Address
                {
                    FirstName = a.FirstName, LastName = a.LastName, Company = a.Company, Street = a.Street, Street2 = a.Street2,
                    City = a.City, State = a.State, Zip = a.Zip, Country = a.Country, Phone = a.Phone, Email = a.Email
                },
                PaymentMethods = record.Methods.Select(m =>
                {
                    var shown = Copy(m);
                    shown.CardNumber = Cards.Mask(m.CardNumber);
                    shown.Account = Cards.Mask(m.Account);
                    shown.CardCode = null;
                    return shown;
                }).ToArray()
            };
        }

        private static PaymentMethod Copy(PaymentMethod method)
        {
            var copy = new PaymentMethod();
            if (method == null) return copy;
            foreach (var property in typeof(PaymentMethod).GetProperties()) property.SetValue(copy, property.GetValue(method));
            return copy;
        }
    }
}
