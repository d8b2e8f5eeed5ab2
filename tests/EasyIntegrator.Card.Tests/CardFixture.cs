using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml;
using BritetecHAL;
using EmergepayIntegration;
using EmergepayService;
using HardwareLibrary;
using HardwareLibrary.Interfaces;
using IOC;
using RentaLia.Interfaces;
using SimpleInjector;
using SimpleInjector.Lifestyles;
using TslService;
using Xunit;
using ZalraVex.Interface;

namespace EasyIntegrator.Card.Tests
{
    // The hub as the EI server's App builds it (its registrations of these parts, the dialog
    // handlers resolved first), with the TSL and Emergepay stand-ins and the USAePay plug-in in
    // Devices/. The transaction windows are played by the cashier below.
    public class CardFixture : IDisposable
    {
        public const string SourceKey = "card-key";
        const string EmergepayToken = "ep-card-token";
        public readonly TslServiceHost Tsl = new TslServiceHost();
        public readonly EmergepayServiceHost Emergepay = new EmergepayServiceHost(EmergepayToken);
        public readonly IEasyIntegrator Ei;

        public CardFixture()
        {
            // Earlier runs' unsent results would go out with every report (HardwareLibrary's retry files).
            foreach (var file in Log.GetMissingTransactionLogs("MissingTransactionResult.txt"))
                File.Delete(file);
            Tsl.Start(0);
            var port = Tsl.Port;
            TSLClass.LocalhostApiUrl = "http://127.0.0.1:" + port;
            Emergepay.Start(0);
            EmergepayIntegration.Emergepay.LocalEndpointUrl = Emergepay.BaseUrl;

            Kernel.Container.Options.DefaultScopedLifestyle = new ThreadScopedLifestyle();
            Kernel.Container.Register<eiserver.BRITETECUtils>(Lifestyle.Singleton);
            Kernel.Container.Register<IEasyIntegrator, HardwareLibrary.EasyIntegrator>(Lifestyle.Singleton);
            Kernel.Container.Register<ICustomer, Customer>(Lifestyle.Transient);
            Kernel.Container.Register<IBritetecScreen, CashierScreen>(Lifestyle.Scoped);
            Kernel.Container.Register<IBritetecQuestion, CashierQuestion>(Lifestyle.Scoped);
            Kernel.Container.Register<IVtsClient, VtsClient>(Lifestyle.Transient);
            Kernel.Container.Register<ITslClass, TSLClass>(Lifestyle.Transient);
            Kernel.Container.Register<IEmergepay, EmergepayIntegration.Emergepay>(Lifestyle.Transient);
            Kernel.Container.GetInstance<eiserver.BRITETECUtils>();
            Ei = Kernel.Container.GetInstance<IEasyIntegrator>();
        }

        public void Dispose()
        {
            Emergepay.Stop();
            Tsl.Stop();
        }

        /// <summary>The POS's setup: MivoNo.net with the USAePay source key, the pad named, extra Params attributes.</summary>
        public static string Setup(string command, string transFields, string pad = "", string moreParams = "") =>
            "<Document Command=\"" + command + "\"><Params Processor=\"MivoNo.net\" LocationId=\"loc-card\" ReportingEndpoint=\"Localhostapi\" TestMode=\"True\" " +
            "UserName=\"" + Hatzfana.hatzfen(SourceKey) + "\" Password=\"" + Hatzfana.hatzfen("1234") + "\" EmergepayOid=\"org-card\" " +
            "EmergepayAuthToken=\"" + Hatzfana.hatzfen(EmergepayToken) + "\" " + moreParams + " />" +
            "<Devices><Pinpads SelectedDevice=\"" + pad + "\"><MP200 DeviceKey=\"dk-card\" /></Pinpads></Devices>" +
            "<TransFields " + transFields + " /></Document>";

        /// <summary>
        /// One POS request as EiManager.query runs it (past its computer-id check): the setup, the
        /// TransFields, a TSL record begun (the processor's reference looked up for UniqueTransRef),
        /// the command, the record sent (and stored). Returns the request's result and record.
        /// </summary>
        public (IResultsFields Results, ITslClass Tsl) Request(string xml, Action command)
        {
            Assert.True(Ei.LoadSetup(xml));
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            Ei.TransFields.populateTransFields(doc.DocumentElement);
            var tsl = Kernel.Container.GetInstance<ITslClass>();
            var reference = Ei.TransFields.UniqueTransRef;
            if (!string.IsNullOrWhiteSpace(reference) && reference != "0" && !reference.StartsWith("DT"))
            {
                var stored = tsl.GetTransactionToken(Ei, reference);
                if (stored != null)
                {
                    Ei.TransFields.UniqueTransRef = stored.UniqueTransRef;
                    Ei.TransFields.AccountExpirationDate = stored.AccountExpiryDate;
                    Ei.TransFields.AccountCardType = stored.AccountCardType;
                }
            }
            tsl.BeginTransaction();
            Ei.TransFields.UniqueTransRef = StaticMethods.FixTransactionReference(Ei, doc.DocumentElement.GetAttribute("Command"));
            try
            {
                command();
                WaitFor(() => tsl.TransactionId != Guid.Empty);
                tsl.SendData();
                WaitFor(() => tsl.GetTransaction(tsl.ExternalTransactionId) != null);
                return (Ei.ResultsFields, tsl);
            }
            finally
            {
                Ei.Clear();
            }
        }

        /// <summary>The MP200 driver, loaded by BritetecHAL from Devices/ as the EI server loads it.</summary>
        public IDevice LoadMp200()
        {
            var dir = Path.GetDirectoryName(typeof(CardFixture).Assembly.Location);
            var info = BritetecHal.GetDeviceInfo(Path.Combine(dir, "Devices", "ZalraVex.Mp200.dll"));
            return BritetecHal.LoadAssembly<IDevice>(Ei, info.FileName, info.DeviceType);
        }

        public static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(50);
            }
        }
    }

    // The card screen as the cashier works it (CardScreenViewModel's processing, without the
    // window): the keyed card goes into TransFields, then the duplicate check and the hub's step.
    class CashierScreen : IBritetecScreen
    {
        public static string CardNumber;
        public static readonly string Expiration = "12" + (DateTime.Today.Year % 100 + 3);

        public bool? ShowDialog()
        {
            var ei = Kernel.Container.GetInstance<IEasyIntegrator>();
            var fields = ei.TransFields;
            if (CardNumber != null)
            {
                ei.ParseSwipe(CardNumber);
                fields.AccountData = CardNumber;
                fields.AccountExpirationDate = Expiration;
                fields.CVVNumber = "123";
                fields.BillingStreetAddress = "1 Main St";
                fields.BillingZip = "30301";
                ei.Swipe = CardNumber;
            }
            DialogResult = !ei.IsDuplicate() && (ei.ConfigFields.UseEmergepayForManualTransactions
                ? ei.ProcessItOnEmergePay()
                : ei.ConfigFields.IsRapidConnect() || ei.ProcessIt(fields.AccountData, "", false));
            return DialogResult;
        }

        public bool? DialogResult { get; private set; }
        public void Close() { }
        public bool Activate() => true;
        public Dispatcher Dispatcher => null;
        public double Top => 0;
        public double Left => 0;
    }

    // The cashier's answer to a Yes/No question.
    class CashierQuestion : IBritetecQuestion
    {
        public static bool Answer;
        public static string Asked;
        public void SetParams(string message, string title, MessageBoxIcon icon, bool noAsDefaultButton) => Asked = message;
        public bool? ShowDialog() => DialogResult = Answer;
        public bool? DialogResult { get; private set; }
    }
}
