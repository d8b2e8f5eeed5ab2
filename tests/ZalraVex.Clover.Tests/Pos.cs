using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BritetecHAL;
using HardwareLibrary;
using IOC;
using Messaging;
using Messaging.Messages;
using SimpleInjector;
using SimpleInjector.Lifestyles;
using TslService;
using Xunit;
using ZalraVex.Interface;

namespace ZalraVex.Clover.Tests
{
    /// <summary>
    /// The EI server around the driver: the hub and dialog handlers registered as its App does, the
    /// TSL stand-in it reports to, and the Clover driver loaded from Devices through BritetecHAL
    /// with the hub. The terminal is the SDK stand-in's, reached at 127.0.0.1:TerminalPort.
    /// </summary>
    public sealed class Pos : IDisposable
    {
        public const int TerminalPort = 12345;

        readonly TslServiceHost _tsl = new TslServiceHost();
        readonly List<ShowAlertMessage> _alerts = new List<ShowAlertMessage>();

        public IEasyIntegrator Ei { get; }
        public IDevice Device { get; private set; }

        public Pos()
        {
            _tsl.Start(0);
            var port = _tsl.Port;
            TSLClass.LocalhostApiUrl = "http://127.0.0.1:" + port;

            Kernel.Container.Options.DefaultScopedLifestyle = new ThreadScopedLifestyle();
            Kernel.Container.Register<eiserver.BRITETECUtils>(Lifestyle.Singleton);
            Kernel.Container.Register<IEasyIntegrator, EasyIntegrator>(Lifestyle.Singleton);
            Kernel.Container.Register<ITslClass, TSLClass>(Lifestyle.Transient);
            Kernel.Container.Register<IBritetecQuestion, Question>(Lifestyle.Scoped);
            Kernel.Container.GetInstance<eiserver.BRITETECUtils>();
            Ei = Kernel.Container.GetInstance<IEasyIntegrator>();
            MessageBus.Receive<ShowAlertMessage>(this, m => { lock (_alerts) _alerts.Add(m); });
        }

        public void Dispose()
        {
            (Device as IDisposable)?.Dispose();
            _tsl.Stop();
        }

        /// <summary>The setup the POS sends, with the Clover settings given, then a new driver
        /// instance on it (as the settings panel makes one after a save).</summary>
        public IDevice Load(string tipMode = "1", string signatureLocation = "None", string posName = "EI tests", string more = "CardEntry=\"15\"")
        {
            (Device as IDisposable)?.Dispose();
            Assert.True(Ei.LoadSetup(
                "<Document Command=\"CreditSale\"><Params Processor=\"MivoNoGateway\" LocationId=\"loc-1\" ReportingEndpoint=\"Localhostapi\" />" +
                "<Devices><Pinpads SelectedDevice=\"Clover\"><Clover SubType=\"Flex\" ConnectionType=\"IPAddress\" IPAddress=\"127.0.0.1\" " +
                $"PortNumber=\"{TerminalPort}\" POSName=\"{posName}\" RemoteApplicationId=\"ei.tests\" TransactionTimeout=\"20\" " +
                $"TipMode=\"{tipMode}\" SignatureLocation=\"{signatureLocation}\" SignatureThreshold=\"0\" {more} />" +
                "</Pinpads></Devices></Document>"));
            Device = BritetecHal.LoadAssembly<IDevice>(Ei, "ZalraVex.Clover.dll", "ZalraVex.Clover.Clover");
            Ei.TheDevice = Device;
            Ei.TheSelectedPinPad = SelectedPINPad.Clover;
            return Device;
        }

        public IClover Clover => (IClover)Device;

        /// <summary>
        /// One request from the POS: the transaction fields as the EI server fills them (the POS's
        /// reference in OriginalUniqueTransRef, and in UniqueTransRef unless a stored card's token
        /// goes there), DoTransaction, and the device's answer on the message bus.
        /// </summary>
        public CloverPaymentResponse Run(string transType, decimal total, decimal tip = 0m, string reference = "", string approval = "", string token = null)
        {
            Ei.Clear();
            var fields = Ei.TransFields;
            fields.TransType = transType;
            fields.AmountTotal = total;
            fields.AmountTip = tip;
            fields.UniqueTransRef = token ?? reference;
            fields.OriginalUniqueTransRef = reference;
            fields.ApprovalNumber = approval;

            var responses = new BlockingCollection<CloverPaymentResponse>();
            var recipient = new object();
            MessageBus.Receive<CloverPaymentResponse>(recipient, responses.Add);
            try
            {
                Device.DoTransaction();
                Assert.True(responses.TryTake(out var response, TimeSpan.FromSeconds(40)), "no answer from the device");
                // The driver finishes the request on its own thread after answering.
                var thread = (Thread)Device.GetType().GetField("_transThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Device);
                thread?.Join(TimeSpan.FromSeconds(40));
                Assert.Equal(0, responses.Count);
                return response;
            }
            finally
            {
                MessageBus.UnRegister(recipient);
            }
        }

        /// <summary>Reports the answer to TSL as the EI server does after a transaction; the POS
        /// later names the transaction by the reference this returns.</summary>
        public string Report(CloverPaymentResponse r)
        {
            var tsl = Kernel.Container.GetInstance<ITslClass>();
            tsl.BeginTransaction();
            WaitFor(() => tsl.TransactionId != Guid.Empty);
            Ei.ResultsFields = new ResultsFields(Ei)
            {
                ResultStatus = r.ResultTxt.Contains("APPROVED"),
                TransactionType = Ei.TransFields.TransType,
                UniqueTransID = string.IsNullOrWhiteSpace(r.Token) ? "CLOVER_" + r.RefNum + "|" + r.SerialNumber : $"CLOVER_{r.RefNum}|TA_{r.Token}",
                AmountProcessed = decimal.Parse(r.ApprovedAmount ?? "0") / 100m,
                CloverPaymentID = r.CloverPaymentID ?? "",
                First6Digits = r.First6DigitsAccountNumber ?? "",
                MaskedAccount = "************" + r.Last4DigitsAccountNumber,
                BillingName = r.BillingName ?? "",
                AccountExpiryDate = r.AccountExpiryDate ?? "",
                AccountCardType = r.CardType ?? ""
            };
            tsl.SendData();
            WaitFor(() => tsl.GetTransaction(tsl.ExternalTransactionId) != null);
            return tsl.ExternalTransactionId;
        }

        /// <summary>The alerts shown while the action ran.</summary>
        public List<ShowAlertMessage> Alerts(Action action)
        {
            lock (_alerts) _alerts.Clear();
            action();
            lock (_alerts) return _alerts.ToList();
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

    /// <summary>The EI server's Yes/No question window as the dialog handler resolves it: the
    /// cashier's answer is set beforehand, the question kept.</summary>
    public sealed class Question : IBritetecQuestion
    {
        public static bool Answer;
        public static readonly List<string> Asked = new List<string>();

        public bool? DialogResult { get; private set; }

        public void SetParams(string message, string title, MessageBoxIcon icon, bool noAsDefaultButton)
        {
            lock (Asked) Asked.Add(message);
        }

        public bool? ShowDialog()
        {
            return DialogResult = Answer;
        }
    }
}
