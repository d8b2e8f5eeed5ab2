/*
 * Drives the hub's gift, ACH, customer-vault and report commands the way a request flows through
 * it. Request resets the shared hub, loads the whole XML document as setup, then fills TransFields
 * and, for customer commands, CustomerFields. Each test then calls the step a screen would call
 * and checks ResultsFields. Gift and report tests start local hosts, and vault tests read the
 * vault plug-in's static transaction list by reflection on the type the hub loads.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using ServerlessGiftService;
using TslService;
using Xunit;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;

namespace HardwareLibrary.Tests
{
    // The hub's service commands as EiManager and the screens drive them: the request (setup and
    // fields) read as EiManager reads it, then the step the screen calls on the hub, against the
    // gift, vault and TSL stand-ins.
    public class ServicesCommandsTests
    {
        // EiManager.query: LoadSetup of the whole request, its TransFields and, for customer
        // commands, its CustomerFields.
        static IEasyIntegrator Request(string command, string setup, string fields)
        {
            var ei = Hub.Ei;
            // Clear comes first because Hub.Ei is shared; without it, fields from an earlier
            // request or test would carry over into this one.
            ei.Clear();
            var xml = "<Document Command=\"" + command + "\"><Params Processor=\"MivoNoGateway\" " + setup + " />" +
                      "<Devices><Pinpads SelectedDevice=\"\" /></Devices>" + fields + "</Document>";
            // LoadSetup must accept the document before its fields are read; the same XML string
            // is then parsed again for the field objects.
            Assert.True(ei.LoadSetup(xml));
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            ei.TransFields.populateTransFields(doc.DocumentElement);
            if (Trans.IsCustomerTransaction(command))
                ei.Customer.customerFields.populateCustomerFields(StaticMethods.GetElement(doc.DocumentElement, "CustomerFields", true));
            return ei;
        }

        /// <summary>
        /// Builds Params attributes with an encoded user name and password and test mode on, so
        /// each test can use its own source key and stay apart from the others in the vault store.
        /// </summary>
        static string Vault(string sourceKey) =>
            "UserName=\"" + Hatzfana.hatzfen(sourceKey) + "\" Password=\"" + Hatzfana.hatzfen("1234") + "\" TestMode=\"True\"";

        // The vault plug-in's type as BritetecHAL loads it from Devices (its static store is that copy's).
        static Type VaultType => BritetecHAL.BritetecHal.LoadService(Customer.SERVICE_DLL, Customer.SERVICE_TYPE).GetType();

        /// <summary>
        /// Calls the plug-in's static Transactions(sourceKey, true) through reflection and reads
        /// one property of the last entry, which is the most recent thing sent under that key.
        /// </summary>
        static object Last(string sourceKey, string property)
        {
            var sent = ((IList)VaultType.GetMethod("Transactions").Invoke(null, new object[] { sourceKey, true })).Cast<object>().Last();
            return sent.GetType().GetProperty(property).GetValue(sent);
        }

        [Fact]
        public void Gift_redeem_takes_value_off_the_card_and_the_balance_shows_the_rest()
        {
            // The host is created with the token that the setup passes, encoded, as
            // ServerlessGiftAuthToken.
            var service = new ServerlessGiftServiceHost("gift-token");
            service.Start(0);
            try
            {
                var setup = "TestMode=\"True\" TestServerlessGiftUrl=\"" + service.BaseUrl + "\" ServerlessGiftAuthToken=\"" + Hatzfana.hatzfen("gift-token") + "\"";
                const string card = "6035710000000001";
                // Adding value to the keyed card sets the 25.00 that the later redeems draw from.
                var ei = Request("GiftAddValue", setup, "<TransFields TransType=\"GiftAddValue\" AmountTotal=\"25.00\" AccountData=\"" + card + "\" />");
                ei.ProcessGift();
                Assert.True(ei.ResultsFields.ResultStatus, ei.ResultsFields.ResultMessage);

                // This time the same card arrives as track data, so the entry method is reported
                // as Swiped and the balance falls from 25.00 to 15.00.
                ei = Request("GiftRedeem", setup, "<TransFields TransType=\"GiftRedeem\" AmountTotal=\"10.00\" AccountData=\";" + card + "=49121010000?\" />");
                ei.ProcessGift();
                Assert.True(ei.ResultsFields.ResultStatus, ei.ResultsFields.ResultMessage);
                Assert.Equal((10.00m, 15.00m, "Swiped"), (ei.ResultsFields.AmountProcessed, ei.ResultsFields.AmountBalance, ei.ResultsFields.AccountEntryMethod));
                Assert.NotEmpty(ei.ResultsFields.UniqueTransID);
                Assert.NotEmpty(ei.ResultsFields.ApprovalNumberResult);

                // Asking for 50.00 against the 15.00 left is refused with nothing processed, and
                // the host still holds 15.00 afterwards.
                ei = Request("GiftRedeem", setup, "<TransFields TransType=\"GiftRedeem\" AmountTotal=\"50.00\" AccountData=\"" + card + "\" />");
                ei.ProcessGift();
                Assert.Equal((false, "Insufficient funds.", 0m), (ei.ResultsFields.ResultStatus, ei.ResultsFields.ResultMessage, ei.ResultsFields.AmountProcessed));

                // The redeem-max screen asks the balance first, under the request's own type.
                ei = Request("GiftRedeemMax", setup, "<TransFields TransType=\"GiftRedeemMax\" AmountTotal=\"50.00\" AccountData=\"" + card + "\" />");
                // GetGiftBalance returns the 15.00 without changing TransType, so the request
                // keeps its GiftRedeemMax type.
                Assert.Equal(15.00m, ei.GetGiftBalance());
                Assert.Equal("GiftRedeemMax", ei.TransFields.TransType);
                Assert.Equal(15.00m, service.BalanceOf(card));

                // Setup's gift connection test: a balance of card "0" is answered as an invalid card.
                ei = Request("GiftBalance", setup, "<TransFields TransType=\"GiftBalance\" AccountData=\"0\" />");
                // ProcessGift runs and then GetXmlRequest; the message checked is what is left
                // after both.
                ei.ProcessGift();
                ei.GetXmlRequest("GiftBalance");
                Assert.Equal("Invalid Card Number", ei.ResultsFields.ResultMessage);
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void Ach_sale_goes_to_the_vault_gateway_as_a_check_and_a_bad_return_is_refused()
        {
            // Vault builds credentials for source key SK-ACH, and the same key is later passed to
            // Last to read what the vault received.
            var ei = Request("ACHSale", Vault("SK-ACH"), "<TransFields TransType=\"ACHSale\" AmountTotal=\"40.00\" />");
            // What the ACH screen copies from the check form before it sends.
            ei.TransFields.BillingName = "JANE DOE";
            ei.TransFields.AccountData = "123456789";
            ei.TransFields.Routing = "021000021";
            ei.TransFields.ACHType = "Checking";
            ei.TransFields.ACHFormat = "PPD";
            // PrepareCcRequest then GetXmlRequest is the order in which the request is sent. The
            // result carries card type CK, and its UniqueTransID is the vault's RefNum.
            ei.PrepareCcRequest("ACHSale");
            ei.GetXmlRequest("ACHSale");
            Assert.True(ei.ResultsFields.ResultStatus, ei.ResultsFields.ResultMessage);
            Assert.Equal((40.00m, "CK"), (ei.ResultsFields.AmountProcessed, ei.ResultsFields.AccountCardType));
            Assert.Equal(ei.ResultsFields.UniqueTransID, Last("SK-ACH", "RefNum"));
            Assert.Equal(("check:sale", 40.00m), ((string)Last("SK-ACH", "Command"), (decimal)Last("SK-ACH", "Amount")));

            // The return uses routing 021000022 instead of the sale's 021000021. It is still sent
            // as check:credit, so the refusal comes from the vault's answer.
            ei = Request("ACHReturn", Vault("SK-ACH"), "<TransFields TransType=\"ACHReturn\" AmountTotal=\"5.00\" />");
            ei.TransFields.AccountData = "123456789";
            ei.TransFields.Routing = "021000022";
            ei.PrepareCcRequest("ACHReturn");
            ei.GetXmlRequest("ACHReturn");
            Assert.Equal((false, "Invalid routing number", 0m), (ei.ResultsFields.ResultStatus, ei.ResultsFields.ResultMessage, ei.ResultsFields.AmountProcessed));
            Assert.Equal("check:credit", Last("SK-ACH", "Command"));
        }

        [Fact]
        public void A_bank_account_added_to_a_customer_is_deleted_by_the_payment_id_of_the_request()
        {
            // The customer is added through the reflected type, so it lands in the same static
            // store that the hub's plug-in reads.
            var custNum = (string)VaultType.GetMethod("AddCustomer").Invoke(null, new object[] { "SK-CUST", true, new CustomerObject
            {
                PaymentMethods = new[] { new PaymentMethod { MethodType = "CreditCard", CardNumber = "4111111111111111", CardExpiration = "2030-01" } }
            } });
            // CustomerRef arrives through CustomerFields, which Request fills for this command, as
            // the next assert confirms.
            var ei = Request("AddCheckPayment", Vault("SK-CUST"), "<TransFields /><CustomerFields CustomerRef=\"" + custNum + "\" />");
            Assert.Equal(custNum, ei.Customer.CustomerRef);
            // What the payments screen does on Save for a bank account.
            ei.Customer.getCustomerObject(ei.Customer.CustomerRef);
            var id = ei.Customer.addCustomerPaymentMethod(new PaymentMethod
            {
                MethodType = ei.Customer.METHODTYPE_ACH, Account = "987654321", Routing = "021000021", AccountType = "Checking", SecondarySort = "0"
            }, true, true);
            // The new bank account is listed first, ahead of the original card.
            Assert.Equal(id, ei.Customer.getCustomerObject(custNum).PaymentMethods[0].MethodID);

            ei = Request("DeletePayment", Vault("SK-CUST"), "<TransFields /><CustomerFields CustomerRef=\"" + custNum + "\" PaymentID=\"" + id + "\" />");
            // The id to delete is the PaymentID attribute of the request, read through
            // CustomerFields. On success the message names that id.
            Assert.True(ei.Customer.DeletePayment(ei.Customer.CustomerRef, ei.Customer.PaymentID));
            Assert.Equal((true, "Payment " + id + " Deleted"), (ei.ResultsFields.ResultStatus, ei.ResultsFields.ResultMessage));
            // Only the credit card remains after the delete.
            Assert.Equal("CreditCard", ei.Customer.getCustomerObject(custNum).PaymentMethods.Single().MethodType);
        }

        [Fact]
        public void Transactions_report_is_written_to_the_requested_file_and_a_refused_one_is_not()
        {
            var tsl = new TslServiceHost();
            tsl.Start(0);
            var port = tsl.Port;
            // A GUID in the file name keeps runs apart. File.Delete in finally does not throw when
            // the file is already gone.
            var file = Path.Combine(Path.GetTempPath(), "ei-report-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                // LocalhostApiUrl is static, so it is set before any request uses TSL.
                TSLClass.LocalhostApiUrl = "http://127.0.0.1:" + port;
                const string setup = "LocationId=\"loc-rep\" ReportingEndpoint=\"Localhostapi\"";
                // fileName, fromDate and toDate are read from TransFields attributes and handed
                // straight to the report call.
                var ei = Request("ReportTransactionsToFile", setup,
                    "<TransFields fileName=\"" + file + "\" fromDate=\"2020-01-01\" toDate=\"2099-01-01\" />");
                ei.ReportsFields.ReportTransactionsToFile(ei.TransFields.fileName, ei.TransFields.fromDate, ei.TransFields.toDate);
                // Success is checked through IsApproved, and ResultMessage is shown if it fails.
                Assert.True(ei.IsApproved(), ei.ResultsFields.ResultMessage);
                var report = File.ReadAllText(file);
                Assert.StartsWith("Transactions report", report);
                Assert.Contains("loc-rep", report);
                File.Delete(file);

                ei = Request("ReportOpenBatchToFile", setup, "<TransFields fileName=\"" + file + "\" Format=\"Pdf\" />");
                // An unsupported Format is refused and no file is written. The reason, ending in
                // "-TSL", is left in ReportData.
                Assert.False(ei.ReportsFields.ReportOpenBatchToFile(ei.TransFields.fileName));
                Assert.Equal("Format 'Pdf' not supported. Use Text, Csv or Json.-TSL", ei.ReportsFields.ReportData);
                Assert.False(File.Exists(file));
            }
            finally
            {
                tsl.Stop();
                File.Delete(file);
            }
        }
    }
}
