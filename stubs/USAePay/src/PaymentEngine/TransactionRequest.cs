// Stand-in (not the vendor's SDK): what the driver asks the terminal to run.
namespace PaymentEngine
{
    public class TransactionRequest
    {
        public string DeviceKey { get; set; }
        /// <summary>"cc:sale" or "cc:authonly".</summary>
        public string Command { get; set; }
        public string Amount { get; set; }
        public string Invoice { get; set; }
        public string Clerk { get; set; }
        public string CustomerID { get; set; }
        public Address BillingAddress { get; set; }
        public bool PromptSignature { get; set; }
    }

    public class Address
    {
        public string FirstName { get; set; }
        public string Street { get; set; }
        public string PostalCode { get; set; }
    }
}
