namespace ZalraVex.Interface.UsaEpay
{
    /// <summary>
    /// The customer-vault web service (USAePay SOAP API), loaded from the Devices folder by
    /// BritetecHal.LoadService. Connect gives the credentials; every other call uses them.
    /// </summary>
    public interface IUsaEpayService
    {
        void Connect(string sourceKey, string pin, bool testMode);
        CustomerObject getCustomer(string custNum);
        bool deleteCustomer(string custNum);
        bool quickUpdateCustomer(string custNum, FieldValue[] fields);
        string addCustomerPaymentMethod(string custNum, PaymentMethod paymentMethod, bool makeDefault, bool verify);
        bool updateCustomerPaymentMethod(PaymentMethod paymentMethod, bool verify);
        bool deleteCustomerPaymentMethod(string custNum, string methodId);
        TransactionResponse runCustomerTransaction(string custNum, string methodId, CustomerTransactionRequest request);
        TransactionResponse runTransaction(string command, CreditCardData card, TransactionDetail details);
        /// <summary>A check (ACH) transaction on the bank account given: command check:sale or check:credit.</summary>
        TransactionResponse runCheckTransaction(string command, CheckData check, TransactionDetail details);
        CreditCardToken saveCard(CreditCardData card);
    }
}
