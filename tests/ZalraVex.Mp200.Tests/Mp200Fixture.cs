/*
 * Builds shared state for the MP200 driver tests. It starts a local TSL host, registers the hub
 * and its services in the static container, loads a setup that names the MP200 as the selected
 * pad, and loads the driver from the Devices folder beside the test assembly. Run sends one
 * transaction through a driver and blocks until its Mp200PaymentResponse message arrives. Record
 * reports a response to TSL and returns the reference that Run then accepts as original.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BritetecHAL;
using HardwareLibrary;
using HardwareLibrary.Interfaces;
using IOC;
using Messaging;
using Messaging.Messages;
using SimpleInjector;
using SimpleInjector.Lifestyles;
using TslService;
using Xunit;
using ZalraVex.Interface;

namespace ZalraVex.Mp200.Tests
{
    // The MP200 driver as the EI server runs it: the hub from the shared container registered as
    // App registers it, the driver loaded by BritetecHAL from Devices/ through its resource, and
    // the TSL stand-in holding the originals that voids, returns, forces and tip adjusts look up.
    public class Mp200Fixture : IDisposable
    {
        public readonly TslServiceHost Tsl = new TslServiceHost();
        public readonly IEasyIntegrator Ei;
        public readonly DeviceInfo Info;
        public readonly IDevice Device;

        public Mp200Fixture()
        {
            Tsl.Start(0);
            var port = Tsl.Port;
            TSLClass.LocalhostApiUrl = "http://127.0.0.1:" + port;

            // Every registration comes before the first GetInstance, because SimpleInjector locks
            // a container once it resolves anything; registering on the static Kernel.Container
            // after that would throw.
            Kernel.Container.Options.DefaultScopedLifestyle = new ThreadScopedLifestyle();
            Kernel.Container.Register<eiserver.BRITETECUtils>(Lifestyle.Singleton);
            Kernel.Container.Register<IEasyIntegrator, EasyIntegrator>(Lifestyle.Singleton);
            Kernel.Container.Register<ICustomer, Customer>(Lifestyle.Transient);
            Kernel.Container.Register<IVtsClient, VtsClient>(Lifestyle.Transient);
            Kernel.Container.Register<ITslClass, TSLClass>(Lifestyle.Transient);
            // BRITETECUtils is resolved once and discarded, so its singleton is created before the
            // hub is built.
            Kernel.Container.GetInstance<eiserver.BRITETECUtils>();
            Ei = Kernel.Container.GetInstance<IEasyIntegrator>();

            // No TransactionTimeout: 0, the terminal's own timeout.
            Assert.True(Ei.LoadSetup(Setup("DeviceKey=\"dk-0001\"")));
            var dir = Path.GetDirectoryName(typeof(Mp200Fixture).Assembly.Location);
            Info = BritetecHal.GetDeviceInfo(Path.Combine(dir, "Devices", "ZalraVex.Mp200.dll"));
            // The hub and the fixture hold the same driver instance.
            Device = Ei.TheDevice = BritetecHal.LoadAssembly<IDevice>(Ei, Info.FileName, Info.DeviceType);
        }

        public void Dispose() => Tsl.Stop();

        /// <summary>
        /// Splices the given attributes into the MP200 element. The user name and password are
        /// passed through Hatzfana.hatzfen before being placed in the setup.
        /// </summary>
        public static string Setup(string mp200Attributes, string userName = "source-key-1") =>
            "<Document Command=\"CreditSale\"><Params Processor=\"MivoNoGateway\" LocationId=\"loc-1\" " +
            "ReportingEndpoint=\"Localhostapi\" TestMode=\"True\" UserName=\"" + Hatzfana.hatzfen(userName) +
            "\" Password=\"" + Hatzfana.hatzfen("1234") + "\" />" +
            "<Devices><Pinpads SelectedDevice=\"MP200\"><MP200 " + mp200Attributes + " /></Pinpads></Devices></Document>";

        /// <summary>Runs one request on the device as the transaction screen does and returns its response.</summary>
        public Mp200PaymentResponse Run(IDevice device, string transType, decimal amount, string account = "", string original = "", decimal tip = 0)
        {
            // The hub's fields are cleared and refilled on every call.
            Ei.Clear();
            var t = Ei.TransFields;
            t.TransType = transType;
            t.AmountTotal = amount;
            t.AmountTip = tip;
            t.AccountData = account;
            // The expiry is December of the two-digit year plus three; for example, a year ending
            // in 40 gives "1243".
            t.AccountExpirationDate = "12" + (DateTime.Today.Year % 100 + 3);
            t.CVVNumber = "123";
            t.BillingZip = "30301";
            t.TransactionReference = "INV-1";
            t.OriginalUniqueTransRef = original;
            Mp200PaymentResponse response = null;
            using (var done = new ManualResetEventSlim())
            {
                // The handler is registered before DoTransaction, so a response sent during the
                // call is not missed. It is unregistered in finally before the event is disposed,
                // so a late response cannot set a disposed event.
                MessageBus.Receive<Mp200PaymentResponse>(this, r => { response = r; done.Set(); });
                try
                {
                    device.DoTransaction();
                    // Fails the test after 20 seconds without a response.
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no response");
                }
                finally
                {
                    MessageBus.UnRegister<Mp200PaymentResponse>(this);
                }
            }
            return response;
        }

        public Mp200PaymentResponse Run(string transType, decimal amount, string account = "", string original = "", decimal tip = 0) =>
            Run(Device, transType, amount, account, original, tip);

        /// <summary>
        /// Reports a result to TSL as the EI server does (the transaction screen's results from the
        /// response, then the report) and returns the reference the POS gets for it.
        /// </summary>
        public string Record(Mp200PaymentResponse response)
        {
            var tsl = Kernel.Container.GetInstance<ITslClass>();
            tsl.BeginTransaction();
            WaitFor(() => tsl.TransactionId != Guid.Empty);
            // ResultsFields is rebuilt from the response as the transaction screen would fill it.
            // AuthAmount is in cents, so "1234" is reported as 12.34.
            Ei.ResultsFields = new ResultsFields(Ei)
            {
                ResultStatus = response.ResultStatus,
                TransactionType = Ei.TransFields.TransType,
                UniqueTransID = response.RefNum,
                ApprovalNumberResult = response.AuthCode,
                AmountProcessed = Dollars(response.AuthAmount),
                MaskedAccount = response.MaskedAccountNum,
                AccountCardType = response.CardType
            };
            // TransactionReference takes the response's RefNum before SendData reports it.
            Ei.TransFields.TransactionReference = response.RefNum;
            tsl.SendData();
            WaitFor(() => tsl.GetTransaction(tsl.ExternalTransactionId) != null);
            // A later void, return, force or tip adjust passes this ExternalTransactionId as
            // original.
            return tsl.ExternalTransactionId;
        }

        /// <summary>
        /// Turns a string of cents into dollars: "4500" becomes 45.00. An empty string throws.
        /// </summary>
        public static decimal Dollars(string cents) => decimal.Parse(cents) / 100m;

        /// <summary>
        /// Polls every 50 ms until done returns true, and fails the test after 20 seconds.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
