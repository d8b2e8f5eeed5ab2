using System;
using System.Collections.Generic;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;

namespace ZalraVex.Mp200.Tests
{
    // The POS's customer reference only: the EI server's customer vault is not in the build, and
    // the driver reads nothing of it but CustomerRef.
    class PosCustomer : ICustomer
    {
        public string CustomerRef { get; set; } = "C-1";
        public string PaymentID { get; set; }
        public CustomerObject CustomerObject => null;
        public CustomerFields customerFields { get; set; }
        public SecurityFields securityFields => null;
        public bool IsFake => true;
        public string METHODTYPE_ACH => "ACH";
        public string METHODTYPE_CREDITCARD => "CreditCard";
        public void UpdatePayments(string customerRef) => throw new NotSupportedException();
        public bool UpdateCustomer(string customerRef) => throw new NotSupportedException();
        public void AddCheckPayment(string customerRef) => throw new NotSupportedException();
        public void AddCreditPayment(string customerRef) => throw new NotSupportedException();
        public bool DeleteCustomer(string customerRef) => throw new NotSupportedException();
        public bool DeletePayment(string customerRef, string paymentId) => throw new NotSupportedException();
        public bool UpdateExpirationDate(string customerRef, string paymentId) => throw new NotSupportedException();
        public CustomerObject getCustomerObject(string customerRef) => throw new NotSupportedException();
        public string addCustomerPaymentMethod(PaymentMethod paymentMethod, bool makeDefault, bool verify) => throw new NotSupportedException();
        public bool updatePaymentMethod(PaymentMethod paymentMethod, bool verify) => throw new NotSupportedException();
        public void deletePaymentMethod(string methodId) => throw new NotSupportedException();
        public void setAsDefault(string methodId) => throw new NotSupportedException();
        public void getDefaultPayment(ref string paymentId, ref string cardType, ref string paymentInfo) => throw new NotSupportedException();
        public void quickUpdate(List<FieldValue> fields, string customerRef) => throw new NotSupportedException();
        public TransactionResponse runCustomerTransaction(string custNum, CustomerTransactionRequest request, string command, string methodId) => throw new NotSupportedException();
        public bool preAuth(string account, string expiration, string street, string zip, string cvv, string name) => throw new NotSupportedException();
        public CreditCardToken saveCard(string expiration, string cardNumber, string cvv, string zip, string street) => throw new NotSupportedException();
        public void setConnectionParams(ICommunicationFields communicationFields) => throw new NotSupportedException();
        public bool TestAccount(bool quietly) => throw new NotSupportedException();
    }
}
