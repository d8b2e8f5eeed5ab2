/*
 * Moves a customer request's customer values from its XML into properties and back out into the
 * reply. populateCustomerFields reads every property from the request's element. setFields writes
 * a subset of them to a new element under the reply's root, preferring the vault customer's
 * CustomerRef and PaymentID over the ones read. Copy gives an independent duplicate.
 */
using System.Xml;

namespace ZalraVex.Interface
{
    /// <summary>
    /// The CustomerFields element of a customer request and the customer values its reply carries.
    /// </summary>
    public class CustomerFields
    {
        public string CustomerRef { get; set; }
        public string PaymentID { get; set; }
        public string CustomerID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public bool ScheduledPayments { get; set; }

        /// <summary>Reads the request's CustomerFields element; missing attributes read as empty.</summary>
        public void populateCustomerFields(XmlElement element)
        {
            // XmlElement.GetAttribute returns an empty string for a missing attribute, so after
            // this method the string properties are never null.
            CustomerRef = element.GetAttribute(nameof(CustomerRef));
            PaymentID = element.GetAttribute(nameof(PaymentID));
            CustomerID = element.GetAttribute(nameof(CustomerID));
            FirstName = element.GetAttribute(nameof(FirstName));
            LastName = element.GetAttribute(nameof(LastName));
            Company = element.GetAttribute(nameof(Company));
            Street = element.GetAttribute(nameof(Street));
            City = element.GetAttribute(nameof(City));
            State = element.GetAttribute(nameof(State));
            Zip = element.GetAttribute(nameof(Zip));
            Phone = element.GetAttribute(nameof(Phone));
            Email = element.GetAttribute(nameof(Email));
            ScheduledPayments = StaticMethods.IsTrue(element.GetAttribute(nameof(ScheduledPayments)));
        }

        /// <summary>
        /// Adds a CustomerFields element to the reply's root with the customer and payment method
        /// of the request.
        /// </summary>
        public void setFields(XmlDocument doc, IEasyIntegrator easyIntegrator)
        {
            // The reply document must already have a root element, since the new element is
            // appended to DocumentElement.
            var element = doc.CreateElement("CustomerFields");
            // A non-null value from the vault's Customer wins, then the value read from the
            // request, then "". For example, with Customer null and a CustomerRef of "A1" read
            // from the request, "A1" is written.
            element.SetAttribute(nameof(CustomerRef), easyIntegrator.Customer?.CustomerRef ?? CustomerRef ?? string.Empty);
            element.SetAttribute(nameof(PaymentID), easyIntegrator.Customer?.PaymentID ?? PaymentID ?? string.Empty);
            element.SetAttribute(nameof(CustomerID), CustomerID ?? string.Empty);
            element.SetAttribute(nameof(FirstName), FirstName ?? string.Empty);
            element.SetAttribute(nameof(LastName), LastName ?? string.Empty);
            element.SetAttribute(nameof(Company), Company ?? string.Empty);
            // Written as "True" or "False", the way bool.ToString formats it.
            element.SetAttribute(nameof(ScheduledPayments), ScheduledPayments.ToString());
            doc.DocumentElement.AppendChild(element);
        }

        /// <summary>
        /// The shallow clone is still independent here, because every property is either an
        /// immutable string or a bool.
        /// </summary>
        public CustomerFields Copy() => (CustomerFields)MemberwiseClone();
    }

    /// <summary>What the vault account lets the customer screens do.</summary>
    public class SecurityFields
    {
        public bool PreventAddAccount { get; set; }
        public bool PreventOneTimeTransaction { get; set; }
    }
}
