using System.Collections.Generic;

namespace ZalraVex.Interface.Messages
{
    // Results that the VeriFone SoftPay, Ingenico and TransLink device drivers send on the message
    // bus when a transaction on the device ends.

    /// <summary>The raw SoftPay response text (see SoftPay.SoftPayResponse).</summary>
    public class ProcessorResponse
    {
        public string Text { get; set; }
    }

    /// <summary>An Ingenico terminal's result; amounts are in cents, ResponseCode "00"/"10" approve.</summary>
    public class IngenicoPaymentResponse
    {
        public string CardIssuerCode { get; set; }
        public string CardAccount { get; set; }
        public string TotalAmount { get; set; }
        public string ApprovalCode { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string InvoiceNumber { get; set; }
        public string MerchantId { get; set; }
        public string Receipt { get; set; }
        public string BatchNumber { get; set; }
    }

    /// <summary>A TransLink IP device's result; ErrorCode "0000" is success.</summary>
    public class TransLinkResponse
    {
        public string AuthAmt { get; set; }
        /// <summary>"Swiped", "Manual" or "Chip".</summary>
        public string InputMethod { get; set; }
        public string ResultText { get; set; }
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        /// <summary>Last four digits of the card.</summary>
        public string CardNumber { get; set; }
        public string RecNum { get; set; }
        public string CardType { get; set; }
        public string Command { get; set; }
        public string Authorization { get; set; }
        /// <summary>Receipt lines by name.</summary>
        public IEnumerable<KeyValuePair<string, string>> Receipt { get; set; }
    }
}
