/*
 * Carries one payment's amount, optional tip, transaction type, card type, last four card digits
 * and external payment ID.
 */
using com.clover.sdk.v3.payments;

namespace ZalraVex.Clover
{
    class CloverResponse
    {
        public long Amount { get; set; }

        public long? TipAmount { get; set; }

        public string TransType { get; set; }

        public CardType CardType { get; set; }

        public string Last4 { get; set; }
        public string ExternalPaymentId { get; set; }
    }
}
