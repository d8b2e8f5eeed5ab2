/*
 * Sends transactions to a local TSL host through ITslClass instances from the container, then
 * checks they can be read back and reported. Report fills the shared hub's request and result
 * fields between BeginTransaction and SendData. The second test stops the host so an upload fails
 * into the retry file, then starts a new host and checks that the next upload sends the stored one
 * as well. The constructor deletes leftover retry files and points the static URL at this test's
 * host.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using TslService;
using Xunit;
using ZalraVex.Interface;

namespace HardwareLibrary.Tests
{
    // TSL reporting against the stand-in, through the TSLClass the hub's container builds.
    public class TslTests : IDisposable
    {
        readonly TslServiceHost _tsl = new TslServiceHost();

        public TslTests()
        {
            // Retry files left from earlier runs are deleted, so the retry test sees only the file
            // it causes itself.
            foreach (var file in Log.GetMissingTransactionLogs("MissingTransactionResult.txt"))
                File.Delete(file);
            _tsl.Start(0);
            var port = _tsl.Port;
            TSLClass.LocalhostApiUrl = "http://127.0.0.1:" + port;
            Assert.True(Hub.Ei.LoadSetup(Hub.Setup("Processor=\"MivoNoGateway\" LocationId=\"loc-7\" ReportingEndpoint=\"Localhostapi\"")));
        }

        public void Dispose()
        {
            _tsl.Stop();
        }

        /// <summary>
        /// Polls every 50 ms and fails the test after 20 seconds, because the results checked show
        /// up some time after the calls return.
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

        static ITslClass Report(decimal amount, string uniqueTransId)
        {
            var ei = Hub.Ei;
            ei.Clear();
            ei.TransFields.TransType = "CreditSale";
            ei.TransFields.AmountTotal = amount;
            var tsl = IOC.Kernel.Container.GetInstance<ITslClass>();
            tsl.BeginTransaction();
            // The wait lasts until BeginTransaction has set a TransactionId other than Guid.Empty,
            // and only then are the results filled in and sent.
            WaitFor(() => tsl.TransactionId != Guid.Empty);
            // SendData runs after these fields are set on the shared hub.
            ei.ResultsFields.ResultStatus = true;
            ei.ResultsFields.TransactionType = "CreditSale";
            ei.ResultsFields.AmountProcessed = amount;
            ei.ResultsFields.UniqueTransID = uniqueTransId;
            ei.ResultsFields.MaskedAccount = "4111111111111111";
            tsl.SendData();
            return tsl;
        }

        [Fact]
        public void Transaction_is_begun_sent_and_reported()
        {
            var tsl = Report(12.50m, "U-100");
            TransactionDetails details = null;
            WaitFor(() => (details = tsl.GetTransaction(tsl.ExternalTransactionId)) != null);
            Assert.Equal("U-100", details.UniqueTransId);
            Assert.Equal(12.50m, details.AmountProcessed);
            // The stored account keeps only the last four digits: 4111111111111111 becomes
            // XXXXXXXXXXXX1111.
            Assert.Equal("XXXXXXXXXXXX1111", details.MaskedAccount);

            var ei = Hub.Ei;
            // GetReport takes the report name from the shared TransFields and leaves the report
            // text in ReportsFields.ReportData.
            ei.TransFields.ReportName = "Transactions";
            Assert.True(tsl.GetReport());
            Assert.Contains("loc-7", ei.ReportsFields.ReportData);
            Assert.Contains(tsl.ExternalTransactionId, ei.ReportsFields.ReportData);
        }

        [Fact]
        public void A_failed_upload_is_kept_in_the_retry_file_and_sent_with_the_next()
        {
            // The retry file's time stamps must not depend on the machine's AM/PM designators.
            var noDesignators = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            noDesignators.DateTimeFormat.AMDesignator = noDesignators.DateTimeFormat.PMDesignator = "";
            CultureInfo.DefaultThreadCurrentCulture = noDesignators;
            // The host is stopped before Report, so the upload fails and the test waits for the
            // retry file to appear.
            _tsl.Stop();
            var offline = Report(3.00m, "U-OFF");
            // A 10-character external id is still assigned while the host is down.
            Assert.Equal(10, offline.ExternalTransactionId.Length);
            WaitFor(() => Log.GetMissingTransactionLogs("MissingTransactionResult.txt").Any());

            var back = new TslServiceHost();
            back.Start(0);
            var port = back.Port;
            try
            {
                TSLClass.LocalhostApiUrl = "http://127.0.0.1:" + port;
                Report(4.00m, "U-ON");
                // When no retry file is left, the stored upload has gone out together with the
                // next one.
                WaitFor(() => !Log.GetMissingTransactionLogs("MissingTransactionResult.txt").Any());
                var tsl = IOC.Kernel.Container.GetInstance<ITslClass>();
                // The offline transaction is found on the new host under the id it was given while
                // offline.
                var details = tsl.GetTransaction(offline.ExternalTransactionId);
                Assert.NotNull(details);
                Assert.Equal("U-OFF", details.UniqueTransId);
            }
            finally
            {
                back.Stop();
                // The default culture is reset to null so that threads started later use the
                // normal culture again.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }
    }
}
