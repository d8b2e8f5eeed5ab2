/*
 * Exercises the one hub instance from Hub.Ei, which all tests share. The tests cover reading a
 * single XML request into both the normal and the FSA field objects, and parsing swipes while the
 * message bus collects the expiry and card-type updates. They also run vault commands against a
 * customer created directly in the vault's store, and look up card brands by leading digits.
 */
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
            // Both field objects read the same element: AmountTotal lands in TransFields and
            // RxAmount in FsaTransFields.
            ei.TransFields.populateTransFields(request.DocumentElement);
            ei.FsaTransFields.populateTransFields(request.DocumentElement);
            Assert.Equal(12.50m, ei.TransFields.AmountTotal);
            Assert.Equal(3.25m, ei.FsaTransFields.RxAmount);
            // The track data in AccountData is split up. The account number is taken as it stands,
            // the name DOE/JOHN is turned round to "JOHN DOE", and the expiry 2708 (year then
            // month) is read back as "0827".
            Assert.True(ei.TransFields.isSwipe);
            Assert.Equal("4111111111111111", ei.TransFields.acct);
            Assert.Equal("JOHN DOE", ei.TransFields.BillingName);
            Assert.Equal("0827", ei.TransFields.AccountExpirationDate);
            Assert.Equal(60, ei.TransFields.signatureReduction);

            var seen = new List<object>();
            // Both handlers are registered under this test instance, so the single UnRegister in
            // finally removes them both. seen keeps the order in which the messages arrive.
            MessageBus.Receive<UpdateExpDate>(this, m => seen.Add(m.ExpDate));
            MessageBus.Receive<UpdateCardType>(this, m => seen.Add(m.CardType));
            try
            {
                // Together the two swipes must leave exactly "1229" and "MC" in seen. The short
                // account is rejected, and the CR LF after the accepted swipe is not kept in
                // AccountData.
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
        public void Vault_commands_report_their_outcome_and_the_default_method_is_the_new_card()
        {
            var ei = Hub.Ei;
            // The credentials are stored encoded, the form LoadSetup leaves them in, while the
            // vault itself is seeded with the plain source key SK-EI.
            ei.CommunicationFields.UserName = Hatzfana.hatzfen("SK-EI");
            ei.CommunicationFields.UserPassword = Hatzfana.hatzfen("1234");
            ei.CommunicationFields.InTestMode = true;
            var custNum = UsaEpayService.UsaEpayVault.AddCustomer("SK-EI", true, new CustomerObject
            {
                PaymentMethods = new[] { new PaymentMethod { MethodType = "CreditCard", CardNumber = "4111111111111111", CardExpiration = "2030-01" } }
            });
            var customer = new Customer(ei) { Service = new UsaEpayService.UsaEpayVault() };

            // Deleting an unknown method returns false and also sets ResultStatus to false on the
            // shared hub.
            Assert.False(customer.DeletePayment(custNum, "no-such-method"));
            Assert.False(ei.ResultsFields.ResultStatus);

            // The customer is loaded before a method is added, and read again afterwards so that
            // the new method is visible to getDefaultPayment.
            customer.getCustomerObject(custNum);
            // The expiry goes in as "0829" and is stored as "2029-08", as the assert below shows.
            var id = customer.addCustomerPaymentMethod(new PaymentMethod { MethodType = customer.METHODTYPE_CREDITCARD, CardNumber = "5454545454545454", CardExpiration = "0829" }, true, true);
            customer.getCustomerObject(custNum);
            string paymentId = "", cardType = "", info = "";
            customer.getDefaultPayment(ref paymentId, ref cardType, ref info);
            Assert.Equal((id, "MC"), (paymentId, cardType));
            Assert.EndsWith("5454", info);
            Assert.Equal("2029-08", customer.CustomerObject.PaymentMethods.Single(m => m.MethodID == id).CardExpiration);

            Assert.True(customer.DeletePayment(custNum, id));
            Assert.True(ei.ResultsFields.ResultStatus);
            // After the delete only the original card is left.
            Assert.Single(customer.getCustomerObject(custNum).PaymentMethods);
        }

        [Fact]
        public void Card_brand_lookup_covers_brands_on_other_networks()
        {
            // The lookup works on a six-digit prefix, and a prefix with no known brand returns
            // null rather than a default.
            var lookup = new PaymentServiceLayer();
            Assert.Equal("VS", lookup.GetCardTypeInfo("411111").CardType);
            Assert.Equal("DC", lookup.GetCardTypeInfo("361234").CardType);
            Assert.Equal("MC", lookup.GetCardTypeInfo("675912").CardType);
            Assert.Null(lookup.GetCardTypeInfo("990000"));
        }
    }
}
