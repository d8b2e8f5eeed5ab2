using System.Collections.Generic;
using ZalraVex.Interface.UsaEpay;

namespace ZalraVex.Interface
{
    /// <summary>
    /// The customer vault as the EI server uses it: the customer of the current request
    /// (CustomerRef) and payment method (PaymentID), the customer's record, and the operations the
    /// POS commands and the customer screens run on it.
    /// </summary>
    public interface ICustomer
    {
        string CustomerRef { get; set; }
        string PaymentID { get; set; }
        /// <summary>The customer loaded for the current request; null before one is loaded.</summary>
        CustomerObject CustomerObject { get; }
        CustomerFields customerFields { get; set; }
        SecurityFields securityFields { get; }
        /// <summary>True when the last preAuth was approved without a transaction reference, so nothing real was authorised.</summary>
        bool IsFake { get; }
        string METHODTYPE_ACH { get; }
        string METHODTYPE_CREDITCARD { get; }

        // POS commands.
        void UpdatePayments(string customerRef);
        bool UpdateCustomer(string customerRef);
        void AddCheckPayment(string customerRef);
        void AddCreditPayment(string customerRef);
        bool DeleteCustomer(string customerRef);
        bool DeletePayment(string customerRef, string paymentId);
        bool UpdateExpirationDate(string customerRef, string paymentId);

        // Vault operations used by the screens.
        CustomerObject getCustomerObject(string customerRef);
        string addCustomerPaymentMethod(PaymentMethod paymentMethod, bool makeDefault, bool verify);
        bool updatePaymentMethod(PaymentMethod paymentMethod, bool verify);
        void deletePaymentMethod(string methodId);
        void setAsDefault(string methodId);
        void getDefaultPayment(ref string paymentId, ref string cardType, ref string paymentInfo);
        void quickUpdate(List<FieldValue> fields, string customerRef);
        TransactionResponse runCustomerTransaction(string custNum, CustomerTransactionRequest request, string command, string methodId);
        bool preAuth(string account, string expiration, string street, string zip, string cvv, string name);
        CreditCardToken saveCard(string expiration, string cardNumber, string cvv, string zip, string street);

        // Setup.
        void setConnectionParams(ICommunicationFields communicationFields);
        bool TestAccount(bool quietly);
    }
}
