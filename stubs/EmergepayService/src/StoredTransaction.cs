// Stand-in for the Emergepay REST gateway (not the real service): one request the stand-in was sent,
// kept in its in-memory store with the outcome it answered.
using System;

namespace EmergepayService
{
    public class StoredTransaction
    {
        public DateTime Received { get; set; }
        public string Oid { get; set; }
        /// <summary>The last URL segment: sale, tokenizedPayment, refund, void, tokenize, tokenSharing, ...</summary>
        public string Operation { get; set; }
        public string RequestJson { get; set; }
        public int StatusCode { get; set; }
        public bool Approved { get; set; }
        public string ResultMessage { get; set; }

        /// <summary>New id of an approved request; for tokenize and tokenSharing it is the card token.</summary>
        public string UniqueTransId { get; set; }
        /// <summary>The uniqueTransId the request named (token, or the transaction a void/refund/force refers to).</summary>
        public string OriginalUniqueTransId { get; set; }
        public string TransactionType { get; set; }
        public string ExternalTransactionId { get; set; }
        public string TransactionReference { get; set; }
        public string Cashier { get; set; }
        public string BillingName { get; set; }
        public decimal Amount { get; set; }
        public decimal TipAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal AmountProcessed { get; set; }
        public string MaskedAccount { get; set; }
        public string AccountCardType { get; set; }
        /// <summary>MMYY.</summary>
        public string AccountExpiryDate { get; set; }
        /// <summary>True for tokenize / tokenSharing records: they hold a card, not a payment.</summary>
        public bool IsToken { get; set; }
        public bool Voided { get; set; }
    }
}
