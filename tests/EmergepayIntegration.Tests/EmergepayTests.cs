/*
 * Drives end-to-end card transactions through the hub against a local gateway host and a local TSL
 * host that each test starts and stops. xUnit builds a new instance for every test, so the
 * constructor points the static gateway and TSL URLs at that test's hosts and reloads the setup;
 * Dispose stops both hosts. Each test fills the fields with Hub.Prepare, directly or through
 * Keyed, and runs them with Hub.Run. It then checks the returned result and, where needed, the
 * requests the gateway host recorded in Transactions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using EmergepayService;
using HardwareLibrary;
using Messaging;
using Messaging.Messages;
using TslService;
using Xunit;
using ZalraVex.Interface;

namespace EmergepayIntegration.Tests
{
    // Card transactions sent by the container's IEmergepay to the gateway stand-in (and, for voids,
    // looked up in the TSL stand-in), with the setup the POS sends.
    public class EmergepayTests : IDisposable
    {
        const string Token = "ep-token-7";
        const string Visa = "4111111111111111";
        /// <summary>
        /// The host is built with Token, which the setup below carries encoded; a setup carrying a
        /// different token is refused, as the last test checks.
        /// </summary>
        readonly EmergepayServiceHost _gateway = new EmergepayServiceHost(Token);
        readonly TslServiceHost _tsl = new TslServiceHost();

        public EmergepayTests()
        {
            // Each URL is read from its host after Start, so it names the address the host
            // actually listens on.
            _gateway.Start(0);
            Emergepay.LocalEndpointUrl = _gateway.BaseUrl;
            _tsl.Start(0);
            var port = _tsl.Port;
            TSLClass.LocalhostApiUrl = "http://127.0.0.1:" + port;
            // The setup holds the gateway token encoded, as the settings panel stores it.
            Assert.True(Hub.Ei.LoadSetup("<Document><Params Processor=\"MivoNoGateway\" LocationId=\"loc-ep\" " +
                "ReportingEndpoint=\"Localhostapi\" EmergepayOid=\"org-9\" EmergepayAuthToken=\"" + Hatzfana.hatzfen(Token) + "\" />" +
                "<Devices><Pinpads SelectedDevice=\"MP200\" /></Devices></Document>"));
        }

        public void Dispose()
        {
            // Both hosts are stopped after every test, so no test sees the Transactions another
            // test recorded.
            _gateway.Stop();
            _tsl.Stop();
        }

        /// <summary>
        /// Fills a prepared transaction with the keyed test card. AmountTotal includes the tip,
        /// which is also set on its own. The tests call Hub.Run next to send it.
        /// </summary>
        static ITransFields Keyed(string transType, decimal total, decimal tip = 0m)
        {
            var t = Hub.Prepare(transType);
            t.AmountTotal = total;
            t.AmountTip = tip;
            t.AccountData = Visa;
            t.AccountExpirationDate = "1230";
            t.CVVNumber = "123";
            t.BillingName = "Ann Lee";
            t.BillingZip = "30301";
            return t;
        }

        /// <summary>
        /// Saves the test card and returns the token the gateway gives in UniqueTransId; if the
        /// save fails, the test fails with the result message.
        /// </summary>
        static string Tokenize()
        {
            var t = Hub.Prepare("CreditSaveCard");
            t.AccountData = Visa;
            t.AccountExpirationDate = "1230";
            var saved = Hub.Run();
            Assert.True(saved.ResultStatus, saved.ResultMessage);
            return saved.UniqueTransId;
        }

        [Fact]
        public void Keyed_sale_sends_the_tip_apart_from_the_amount()
        {
            Keyed("CreditSale", 25.00m, 5.00m);
            // Logging is turned on and the file's current length noted, so only what this run
            // appends is read back; if the file does not exist yet, reading starts at its
            // beginning.
            Hub.Ei.ConfigFields.LogActive = true;
            var log = Path.Combine(Log.LogPath, "EIServer" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            var logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            var sale = Hub.Run();
            string request;
            // FileShare.ReadWrite lets the file be opened while the logger may still hold it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) { Position = logged }))
                request = reader.ReadToEnd();
            Assert.Contains("EMERGEPAY TRANSACTION REQUEST", request);
            // The logged request must show neither the full card number nor the expiry written as
            // "12-30".
            Assert.DoesNotContain(Visa, request);
            Assert.DoesNotContain("12-30", request);
            Assert.True(sale.ResultStatus, sale.ResultMessage);
            Assert.Equal("Sale", sale.TransactionType);
            // The 25.00 total with a 5.00 tip goes out as a 20.00 amount plus a 5.00 tip;
            // AmountProcessed adds them back to 25.00.
            Assert.Equal("20.00", sale.Amount);
            Assert.Equal("5.00", sale.AmountTipped);
            Assert.Equal("25.00", sale.AmountProcessed);
            Assert.Equal("************1111", sale.MaskedAccount);
            Assert.Equal("M", sale.CvvResponseCode);
            Assert.False(string.IsNullOrEmpty(sale.UniqueTransId));
        }

        [Fact]
        public void Card_is_tokenized()
        {
            var token = Tokenize();
            // Single also asserts that exactly one tokenize request reached the gateway.
            var saved = _gateway.Transactions.Single(s => s.Operation == "tokenize");
            Assert.Equal(token, saved.UniqueTransId);
            Assert.Equal("Visa", saved.AccountCardType);
            Assert.Equal("1230", saved.AccountExpiryDate);
            Assert.Equal("************1111", saved.MaskedAccount);
        }

        [Fact]
        public void Tokenized_sale_charges_the_saved_card_named_with_its_EP_prefix()
        {
            var token = Tokenize();
            var t = Hub.Prepare("TokenizedCreditSale");
            t.AmountTotal = 12.00m;
            t.UniqueTransRef = "EP_" + token;
            var sale = Hub.Run();
            Assert.True(sale.ResultStatus, sale.ResultMessage);
            Assert.Equal("12.00", sale.AmountProcessed);
            Assert.Equal("************1111", sale.MaskedAccount);
            // The gateway receives the token without the "EP_" prefix that UniqueTransRef carried.
            Assert.Equal(token, _gateway.Transactions.Last().OriginalUniqueTransId);
        }

        [Fact]
        public void Authorization_with_a_tip_then_tokenized_force()
        {
            Keyed("CreditAuth", 30.00m, 4.00m);
            var auth = Hub.Run();
            Assert.True(auth.ResultStatus, auth.ResultMessage);
            Assert.Equal("4.00", auth.AmountTipped);
            // For an authorization, AmountProcessed is the 30.00 total, which includes the 4.00
            // tip.
            Assert.Equal("30.00", auth.AmountProcessed);

            var t = Hub.Prepare("TokenizedCreditForce");
            t.AmountTotal = 30.00m;
            t.UniqueTransRef = auth.UniqueTransId;
            var force = Hub.Run();
            Assert.True(force.ResultStatus, force.ResultMessage);
            Assert.Equal("Force", force.TransactionType);
            Assert.Equal("30.00", force.AmountProcessed);
            // The force points at the authorization, as the gateway's last recorded request shows.
            Assert.Equal(auth.UniqueTransId, _gateway.Transactions.Last().OriginalUniqueTransId);
        }

        [Fact]
        public void Keyed_refund()
        {
            Keyed("CreditReturn", 10.00m);
            var refund = Hub.Run();
            Assert.True(refund.ResultStatus, refund.ResultMessage);
            Assert.Equal("Refund", refund.TransactionType);
            Assert.Equal("10.00", refund.AmountProcessed);
        }

        [Fact]
        public void Void_of_a_sale_reported_to_TSL()
        {
            Keyed("CreditSale", 8.00m);
            // The sale is reported to TSL first, because the void looks up its original there by
            // ExternalTransactionId. Each wait polls until the preceding TSL step is visible.
            var tsl = IOC.Kernel.Container.GetInstance<ITslClass>();
            tsl.BeginTransaction();
            WaitFor(() => tsl.TransactionId != Guid.Empty);
            var sale = Hub.Run();
            Assert.True(sale.ResultStatus, sale.ResultMessage);
            var results = Hub.Ei.ResultsFields;
            // The results are filled by hand with what the server would report. The amount is
            // parsed with the invariant culture, so "8.00" reads the same on any machine.
            results.ResultStatus = true;
            results.TransactionType = "CreditSale";
            results.UniqueTransID = sale.UniqueTransId;
            results.AmountProcessed = decimal.Parse(sale.AmountProcessed, CultureInfo.InvariantCulture);
            tsl.SendData();
            WaitFor(() => tsl.GetTransaction(tsl.ExternalTransactionId) != null);

            var t = Hub.Prepare("Void");
            t.OriginalUniqueTransRef = tsl.ExternalTransactionId;
            t.UniqueTransRef = sale.UniqueTransId;
            var notFound = new List<CloverPaymentResponse>();
            // Any CloverPaymentResponse published during the void is collected, and the list must
            // stay empty. Unregistering in finally keeps a failed assert from leaving this handler
            // on the static bus.
            MessageBus.Receive<CloverPaymentResponse>(this, notFound.Add);
            try
            {
                var voided = Hub.Run();
                Assert.True(voided.ResultStatus, voided.ResultMessage);
                Assert.Equal("Void", voided.TransactionType);
                Assert.Equal("8.00", voided.AmountProcessed);
            }
            finally
            {
                MessageBus.UnRegister(this);
            }
            Assert.Empty(notFound);
            // The gateway host must have marked the original sale as voided.
            Assert.True(_gateway.Transactions.Single(s => s.UniqueTransId == sale.UniqueTransId).Voided);
        }

        [Fact]
        public void Unknown_card_token_is_retried_three_times_then_fails_with_the_gateways_message()
        {
            var t = Hub.Prepare("TokenizedCreditSale");
            t.AmountTotal = 5.00m;
            t.UniqueTransRef = "no-such-token";
            var sale = Hub.Run();
            Assert.False(sale.ResultStatus);
            Assert.Equal("Card token does not exist.", sale.ResultMessage);
            // Four tokenizedPayment requests are the first try plus three retries, all refused for
            // the unknown token.
            Assert.Equal(4, _gateway.Transactions.Count(s => s.Operation == "tokenizedPayment"));
        }

        [Fact]
        public void Refused_gateway_token_fails_with_the_gateways_message()
        {
            // Loading another encoded token replaces the one the constructor loaded; this holds
            // only for this test, since the next test's constructor loads the setup again.
            Assert.True(Hub.Ei.LoadSetup("<Document><Params Processor=\"MivoNoGateway\" LocationId=\"loc-ep\" " +
                "ReportingEndpoint=\"Localhostapi\" EmergepayOid=\"org-9\" EmergepayAuthToken=\"" + Hatzfana.hatzfen("not-the-token") + "\" />" +
                "<Devices><Pinpads SelectedDevice=\"MP200\" /></Devices></Document>"));
            Keyed("CreditSale", 10.00m);
            var sale = Hub.Run();
            Assert.False(sale.ResultStatus);
            Assert.Contains("Authorization has been denied", sale.ResultMessage);
        }

        /// <summary>
        /// Polls every 50 ms and fails the test once 20 seconds pass without done returning true; a
        /// condition that is already true returns at once.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                System.Threading.Thread.Sleep(50);
            }
        }
    }
}
