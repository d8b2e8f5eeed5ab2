/*
 * Carries a PAX (POSLink) terminal's result on the message bus as a property bag with no logic.
 * Amounts such as ApprovedAmount, ExtraBalance, RemainingBalance and RequestedAmount are strings,
 * so readers parse them, and the five flags are plain booleans that stay false unless the sender
 * sets them.
 */
namespace Messaging.Messages
{
    /// <summary>A PAX (POSLink) terminal's transaction result; amounts are in cents.</summary>
    public class PosLinkPaymentResponse
    {
        public string ExtData { get; set; }
        public string Timestamp { get; set; }
        public string CardType { get; set; }
        public string BogusAccountNum { get; set; }
        /// <summary>
        /// ApprovedAmount and RequestedAmount are separate fields, so a reader can compare what was
        /// asked for with what was approved.
        /// </summary>
        public string ApprovedAmount { get; set; }
        public string AuthCode { get; set; }
        public string AvsResponse { get; set; }
        public string CvResponse { get; set; }
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public string Message { get; set; }
        public string RefNum { get; set; }
        public string DeviceBatchNumber { get; set; }
        public string MerchantId { get; set; }
        public string IPAddress { get; set; }
        public string PaxGlobalUID { get; set; }
        public string First6Digits { get; set; }
        public string Signature { get; set; }
        public bool UseShortToken { get; set; }
        public bool IsFsa { get; set; }
        public bool TokenSaved { get; set; }
        public bool DuplicateTransaction { get; set; }
        public bool IsTokenTransaction { get; set; }
        public string ExtraBalance { get; set; }
        public string HostCode { get; set; }
        public string HostResponse { get; set; }
        public string RawResponse { get; set; }
        public string RemainingBalance { get; set; }
        public string RequestedAmount { get; set; }
    }
}
