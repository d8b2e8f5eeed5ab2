/*
 * Holds a signature capture result, filled by deserializing the signature app's JSON payload:
 * transaction identifiers, cashier, a millisecond UTC timestamp, PNG signature data, outcome text
 * and a success flag.
 */
namespace ZalraVex.Clover
{
    public class SignatureResponse
    {
        public string externalTransactionId { get; set; }
        public string transactionReference { get; set; }
        public string uniqueTransId { get; set; }
        public string cashier { get; set; }
        public long UTCTimestampMillis { get; set; }
        public string signaturePNG { get; set; }
        public string result { get; set; }
        public string reason { get; set; }
        public string message { get; set; }
        public bool success { get; set; }
    }
}
