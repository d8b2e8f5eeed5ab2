using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Messaging;
using Messaging.Messages;
using Xunit;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;

namespace HardwareLibrary.Tests
{
    // What the hub does for the EI server's EiManager and screens: reading a request's fields,
    // reading a swipe, the customer vault's commands, the card-brand lookup.
    public class EiServerTests
    {
        [Fact]
        public void Request_fields_are_read_and_a_swipe_fills_the_card_entry_screen()
        {
            var ei = Hub.Ei;
            var request = new XmlDocument();
            request.LoadXml("<Document Command=\"CreditSale\"><TransFields TransType=\"CreditSale\" AmountTotal=\"12.50\" " +
                            "AccountData=\"%B4111111111111111^DOE/JOHN^2708101?\" RxAmount=\"3.25\" /></Document>");
            ei.TransFields.populateTransFields(request.DocumentElement);
            ei.FsaTransFields.populateTransFields(request.DocumentElement);
            Assert.Equal(12.50m, ei.TransFields.AmountTotal);
            Assert.Equal(3.25m, ei.FsaTransFields.RxAmount);
            Assert.True(ei.TransFields.isSwipe);
            Assert.Equal("4111111111111111", ei.TransFields.acct);
            Assert.Equal("JOHN DOE", ei.TransFields.BillingName);
            Assert.Equal("0827", ei.TransFields.AccountExpirationDate);
            Assert.Equal(60, ei.TransFields.signatureReduction);

            var seen = new List<object>();
            MessageBus.Receive<UpdateExpDate>(this, m => seen.Add(m.ExpDate));
            MessageBus.Receive<UpdateCardType>(this, m => seen.Add(m.CardType));
            try
            {
                Assert.True(ei.ParseSwipe(";5454545454545454=29121010000?\r\n"));
                Assert.False(ei.ParseSwipe(";12345=2912?"));
            }
            finally
            {
                MessageBus.UnRegister(this);
            }
            Assert.Equal(new object[] { "1229", "MC" }, seen);
            Assert.Equal(";5454545454545454=29121010000?", ei.TransFields.AccountData);
        }

        [Fact]
        public void Vault_commands_report_their_outcome_and_send_card_expiry_as_the_vault_keeps_it()
        {
            var ei = Hub.Ei;
            var vault = new Vault();
            var customer = new Customer(ei) { Service = vault };

            Assert.False(customer.DeletePayment("C-404", "1"));
            Assert.False(ei.ResultsFields.ResultStatus);

            Assert.NotNull(customer.getCustomerObject("C-1"));
            var id = customer.addCustomerPaymentMethod(new PaymentMethod { MethodType = customer.METHODTYPE_CREDITCARD, CardNumber = "5454545454545454", CardExpiration = "0829", CardType = "M" }, true, true);
            Assert.Equal("2029-08", vault.Methods[id].CardExpiration);
            Assert.Equal(("SK", "1234", false), vault.Connected);

            customer.getCustomerObject("C-1");
            string paymentId = "", cardType = "", info = "";
            customer.getDefaultPayment(ref paymentId, ref cardType, ref info);
            Assert.Equal((id, "MC"), (paymentId, cardType));
            Assert.EndsWith("5454", info);
            Assert.DoesNotContain("545454545454", info);

            Assert.True(customer.DeletePayment("C-1", id));
            Assert.True(ei.ResultsFields.ResultStatus);
            Assert.Empty(vault.Methods);
        }

        [Fact]
        public void Card_brand_lookup_covers_brands_on_other_networks()
        {
            var lookup = new PaymentServiceLayer();
            Assert.Equal("VS", lookup.GetCardTypeInfo("411111").CardType);
            Assert.Equal("DC", lookup.GetCardTypeInfo("361234").CardType);
            Assert.Equal("MC", lookup.GetCardTypeInfo("675912").CardType);
            Assert.Null(lookup.GetCardTypeInfo("990000"));
        }

        // The vault of customer C-1: its payment methods in memory.
        class Vault : IUsaEpayService
        {
            public readonly Dictionary<string, PaymentMethod> Methods = new Dictionary<string, PaymentMethod>();
            public (string, string, bool) Connected;
            int _next;

            public Vault()
            {
                Hub.Ei.CommunicationFields.UserName = Hatzfana.hatzfen("SK");
                Hub.Ei.CommunicationFields.UserPassword = Hatzfana.hatzfen("1234");
                Hub.Ei.CommunicationFields.InTestMode = false;
            }

            public void Connect(string sourceKey, string pin, bool testMode) => Connected = (sourceKey, pin, testMode);
            public CustomerObject getCustomer(string custNum) =>
                custNum == "C-1" ? new CustomerObject { CustNum = custNum, PaymentMethods = Methods.Values.ToArray() } : null;
            public bool deleteCustomer(string custNum) => custNum == "C-1";
            public bool quickUpdateCustomer(string custNum, FieldValue[] fields) => custNum == "C-1";
            public string addCustomerPaymentMethod(string custNum, PaymentMethod paymentMethod, bool makeDefault, bool verify)
            {
                paymentMethod.MethodID = (++_next).ToString();
                paymentMethod.SecondarySort = makeDefault ? "0" : "1";
                Methods[paymentMethod.MethodID] = paymentMethod;
                return paymentMethod.MethodID;
            }
            public bool updateCustomerPaymentMethod(PaymentMethod paymentMethod, bool verify) => Methods.ContainsKey(paymentMethod.MethodID);
            public bool deleteCustomerPaymentMethod(string custNum, string methodId) => custNum == "C-1" && Methods.Remove(methodId);
            public TransactionResponse runCustomerTransaction(string custNum, string methodId, CustomerTransactionRequest request) => null;
            public TransactionResponse runTransaction(string command, CreditCardData card, TransactionDetail details) => null;
            public CreditCardToken saveCard(CreditCardData card) => null;
        }
    }
}
