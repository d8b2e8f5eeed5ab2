namespace ZalraVex.Interface.UsaEpay
{
    // The USAePay customer-vault (SOAP) data as the EI server uses it: customers, their saved
    // payment methods and the results of charging them.

    /// <summary>A field name and its new value, for a quick update of a customer.</summary>
    public class FieldValue
    {
        public string Field { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A billing address.</summary>
    public class Address
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Street { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// A saved card (MethodType "CreditCard") or bank account ("ACH"). Card expiry is "yyyy-MM";
    /// SecondarySort "0" marks the default method.
    /// </summary>
    public class PaymentMethod
    {
        public string MethodID { get; set; }
        public string MethodName { get; set; }
        public string MethodType { get; set; }
        public string SecondarySort { get; set; }
        public string CardNumber { get; set; }
        public string CardExpiration { get; set; }
        public string CardCode { get; set; }
        public string CardType { get; set; }
        public string AvsStreet { get; set; }
        public string AvsZip { get; set; }
        public string Account { get; set; }
        public string AccountType { get; set; }
        public string Routing { get; set; }
        public string RecordType { get; set; }
        public string DriversLicense { get; set; }
        public string DriversLicenseState { get; set; }
    }

    /// <summary>A vault customer with its recurring-billing settings and saved payment methods.</summary>
    public class CustomerObject
    {
        public string CustNum { get; set; }
        public string CustomerID { get; set; }
        public Address BillingAddress { get; set; } = new Address();
        public bool Enabled { get; set; }
        public string Schedule { get; set; }
        public decimal Amount { get; set; }
        public string Description { get; set; }
        public bool SendReceipt { get; set; }
        /// <summary>Payments left; "-1" or empty means no limit.</summary>
        public string NumLeft { get; set; }
        /// <summary>Next payment date, "yyyy-MM-dd".</summary>
        public string Next { get; set; }
        public PaymentMethod[] PaymentMethods { get; set; } = new PaymentMethod[0];
    }

    /// <summary>A card saved in the vault by reference (a token).</summary>
    public class CreditCardToken
    {
        public string CardRef { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string CardExpiration { get; set; }
    }

    /// <summary>Amount and text of a transaction.</summary>
    public class TransactionDetail
    {
        public decimal Amount { get; set; }
        public bool AmountSpecified { get; set; }
        public string Description { get; set; }
        public string Invoice { get; set; }
        /// <summary>The original transaction's reference number, for a void, refund or capture.</summary>
        public string RefNum { get; set; }
    }

    /// <summary>A charge of a saved customer.</summary>
    public class CustomerTransactionRequest
    {
        public string Command { get; set; }
        public TransactionDetail Details { get; set; }
    }

    /// <summary>The gateway's answer; ResultCode "A" is approved, "D" declined, "E" error.</summary>
    public class TransactionResponse
    {
        public string ResultCode { get; set; }
        public string Result { get; set; }
        public string Error { get; set; }
        public string RefNum { get; set; }
        public string AuthCode { get; set; }
        public string AvsResultCode { get; set; }
        public string AvsResult { get; set; }
        public string CardCodeResultCode { get; set; }
        public string CardCodeResult { get; set; }
    }

    /// <summary>
    /// A bank account for a one-off check (ACH) transaction: AccountType "Checking" or "Savings",
    /// RecordType the payment format (SEC code such as PPD or WEB).
    /// </summary>
    public class CheckData
    {
        public string Account { get; set; }
        public string Routing { get; set; }
        public string AccountType { get; set; }
        public string RecordType { get; set; }
        public string CheckNumber { get; set; }
        public string DriversLicense { get; set; }
        public string DriversLicenseState { get; set; }
        public string AccountHolder { get; set; }
    }

    /// <summary>Card data for a one-off transaction or for saving a card.</summary>
    public class CreditCardData
    {
        public string CardNumber { get; set; }
        public string CardExpiration { get; set; }
        public string CardCode { get; set; }
        public string AvsStreet { get; set; }
        public string AvsZip { get; set; }
        public string CardHolder { get; set; }
    }

}
