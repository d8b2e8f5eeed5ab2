using RentaLia.Interfaces;
using EmergepayIntegration.Interfaces;
using System.Collections.Generic;
using System.Dynamic;

namespace EmergepayIntegration
{
    /// <summary>
    /// The Helpers class.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Determines whether ExpandoObject contains the specified key value.
        /// </summary>
        /// <param name="dynamicExpandoObject">Dynamic Expando Object.</param>
        /// <param name="keyValue">Key Value.</param>
        public static bool ExpandoContainsKey(dynamic dynamicExpandoObject, string keyValue)
        {
            // Anything not an ExpandoObject gives false, even when it carries a member or property
            // with this name. A null argument also lands here, because "is" is false for null.
            // That means null and non-Expando inputs never reach the cast below.
            if (!(dynamicExpandoObject is ExpandoObject)) return false;

            // The cast holds because ExpandoObject implements IDictionary<string, object>. Each
            // dynamically added member is an entry keyed by its name, so a member set to null
            // still counts as present.
            var dict = (IDictionary<string, object>)dynamicExpandoObject;
            // The check is ordinal and case-sensitive, so "Amount" and "amount" are different
            // keys. A null keyValue makes ContainsKey throw ArgumentNullException rather than
            // return false.
            bool isKey = dict.ContainsKey(keyValue);

            // This only reports whether the key is present, not whether it has a value. Callers
            // should use this before reading a member through dynamic, because reading a missing
            // member throws RuntimeBinderException.
            return isKey;
        }
    }

    /// <summary>
    /// The EmergepayResponse class.
    /// </summary>
    public class EmergepayResponse
    {
        /// <summary>
        /// Gets or sets the EmergepayPaymentResponse.
        /// </summary>
        public EmergepayPaymentResponse TransactionResponse { get; set; }

        /// <summary>
        /// Gets or sets the User Message.
        /// </summary>
        public string UserMessage { get; set; }
    }

    /// <summary>
    /// The EmergepayPaymentResponse class.
    /// </summary>
    public class EmergepayPaymentResponse : IEmergepayPaymentResponse
    {
        /// <summary>
        /// Gets or sets the Unique Transaction ID.
        /// </summary>
        public string UniqueTransId { get; set; }

        /// <summary>
        /// Gets or sets the Batch Number.
        /// </summary>
        public string BatchNumber { get; set; }

        /// <summary>
        /// Gets or sets the Result Message.
        /// </summary>
        public string ResultMessage { get; set; }

        /// <summary>
        /// Gets or sets the Result Status.
        /// </summary>
        public bool ResultStatus { get; set; }

        /// <summary>
        /// Gets or sets the Approval Number on Result.
        /// </summary>
        public string ApprovalNumberResult { get; set; }

        /// <summary>
        /// Gets or sets the Amount Processed.
        /// </summary>
        public string AmountProcessed { get; set; }

        /// <summary>
        /// Gets or sets the Amount.
        /// </summary>
        public string Amount { get; set; }

        /// <summary>
        /// Gets or sets the Amount Tipped.
        /// </summary>
        public string AmountTipped { get; set; }

        /// <summary>
        /// Gets or sets the Amount Balance.
        /// </summary>
        public string AmountBalance { get; set; }

        /// <summary>
        /// Gets or sets the Transaction Reference.
        /// </summary>
        public string TransactionReference { get; set; }

        /// <summary>
        /// Gets or sets the AVS Response Code.
        /// </summary>
        public string AvsResponseCode { get; set; }

        /// <summary>
        /// Gets or sets the AVS Response Text.
        /// </summary>
        public string AvsResponseText { get; set; }

        /// <summary>
        /// Gets or sets the CVV Response Code.
        /// </summary>
        public string CvvResponseCode { get; set; }

        /// <summary>
        /// Gets or sets the CVV Response Text.
        /// </summary>
        public string CvvResponseText { get; set; }

        /// <summary>
        /// Gets or sets the Account Card Type.
        /// </summary>
        public string AccountCardType { get; set; }

        /// <summary>
        /// Gets or sets the Account Expiry Date.
        /// </summary>
        public string AccountExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets the Transaction Type.
        /// </summary>
        public string TransactionType { get; set; }

        /// <summary>
        /// Gets or sets the Billing Name.
        /// </summary>
        public string BillingName { get; set; }

        /// <summary>
        /// Gets or sets the Masked Account.
        /// </summary>
        public string MaskedAccount { get; set; }

        /// <summary>
        /// Gets or sets the Account Entry Method.
        /// </summary>
        public string AccountEntryMethod { get; set; }

        /// <summary>
        /// Gets or sets the External Transaction ID.
        /// </summary>
        public string ExternalTransactionId { get; set; }

        /// <summary>
        /// Gets or sets the Cashier.
        /// </summary>
        public string Cashier { get; set; }
    }

    /// <summary>
    /// The TransactionRequest class.
    /// </summary>
    public class TransactionRequest : ITransactionRequest
    {
        /// <summary>
        /// Gets or sets the Transaction Data.
        /// </summary>
        public object transactionData { get; set; }
    }

    /// <summary>
    /// The TokenizeCardRequest class.
    /// </summary>
    public class TokenizeCardRequest : ITokenizeCardRequest
    {
        /// <summary>
        /// Gets or sets the Account Data.
        /// </summary>
        public object accountData { get; set; }
    }
}
