// Stand-in for the USAePay customer-vault service (not the real service): its in-memory store,
// one per source key (sandbox and live apart), kept for the life of the process.
using System.Collections.Generic;
using System.Linq;
using ZalraVex.Interface.UsaEpay;

namespace UsaEpayService
{
    /// <summary>A transaction the stand-in was sent, with the answer it gave.</summary>
    public class SentTransaction
    {
        public string RefNum { get; set; }
        public string Command { get; set; }
        public decimal Amount { get; set; }
        public string CustNum { get; set; }
        public string MethodID { get; set; }
        /// <summary>The masked card number or bank account.</summary>
        public string Account { get; set; }
        public string OriginalRefNum { get; set; }
        public string Description { get; set; }
        public string Invoice { get; set; }
        public string ResultCode { get; set; }
        public string Error { get; set; }
        public string AuthCode { get; set; }
        public bool Voided { get; set; }
        public bool Captured { get; set; }
        public decimal Refunded { get; set; }
    }

    internal class CustomerRecord
    {
        public CustomerObject Customer;
        /// <summary>The saved methods with their full numbers; the default one first.</summary>
        public readonly List<PaymentMethod> Methods = new List<PaymentMethod>();
        /// <summary>Quick-update fields the customer record has no place for (such as Source).</summary>
        public readonly Dictionary<string, string> OtherFields = new Dictionary<string, string>();
    }

    internal class Account
    {
        public static readonly object Gate = new object();
        private static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        private static int _lastNumber = 1000;

        public readonly Dictionary<string, CustomerRecord> Customers = new Dictionary<string, CustomerRecord>();
        public readonly List<SentTransaction> Transactions = new List<SentTransaction>();
        public readonly Dictionary<string, CreditCardData> Tokens = new Dictionary<string, CreditCardData>();

        /// <summary>The account of a source key; call under Gate.</summary>
        public static Account For(string sourceKey, bool testMode)
        {
            var key = (testMode ? "sandbox:" : "live:") + sourceKey;
            if (!Accounts.TryGetValue(key, out var account)) Accounts[key] = account = new Account();
            return account;
        }

        /// <summary>A number not given out before in this process (customer, method, reference).</summary>
        public static string NextNumber() => (++_lastNumber).ToString();

        public CustomerRecord Customer(string custNum)
        {
            if (custNum != null && Customers.TryGetValue(custNum, out var record)) return record;
            throw UsaEpayVault.Fault("Customer " + custNum + " not found.");
        }

        public SentTransaction Transaction(string refNum) =>
            Transactions.FirstOrDefault(t => refNum != null && t.RefNum == refNum);
    }
}
