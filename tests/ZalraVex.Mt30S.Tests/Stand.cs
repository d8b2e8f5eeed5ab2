using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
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

namespace ZalraVex.Mt30S.Tests
{
    // The EI server's side of the driver: the hub as App builds it, the TSL stand-in, and the
    // driver loaded by BritetecHAL from Devices. Each test gets a pretend terminal of its own (a
    // TCP port of its own on 127.0.0.1; the POSLink stand-in answers in-process).
    public sealed class Stand : IDisposable
    {
        static readonly object Sync = new object();
        static IEasyIntegrator _ei;
        static int _port = 41000;

        readonly TslServiceHost _tsl = new TslServiceHost();

        public Stand()
        {
            _tsl.Start(0);
            var port = _tsl.Port;
            TSLClass.LocalhostApiUrl = "http://127.0.0.1:" + port;
            if (Directory.Exists(PaxDupChecker.LogFolder))
                foreach (var file in Directory.GetFiles(PaxDupChecker.LogFolder, "PaxTransLog_*.xml"))
                    File.Delete(file);
        }

        public void Dispose() => _tsl.Stop();

        public static IEasyIntegrator Ei
        {
            get
            {
                lock (Sync)
                {
                    if (_ei != null) return _ei;
                    Kernel.Container.Options.DefaultScopedLifestyle = new ThreadScopedLifestyle();
                    Kernel.Container.Register<eiserver.BRITETECUtils>(Lifestyle.Singleton);
                    Kernel.Container.Register<IEasyIntegrator, EasyIntegrator>(Lifestyle.Singleton);
                    Kernel.Container.Register<IVtsClient, VtsClient>(Lifestyle.Transient);
                    Kernel.Container.Register<ITslClass, TSLClass>(Lifestyle.Transient);
                    Kernel.Container.GetInstance<eiserver.BRITETECUtils>();
                    return _ei = Kernel.Container.GetInstance<IEasyIntegrator>();
                }
            }
        }

        /// <summary>The setup the POS sends, with the MT30S element (a new terminal unless attributes name one).</summary>
        public static void Setup(string mt30s = null)
        {
            mt30s = mt30s ?? $"CommType=\"TCP\" IP=\"127.0.0.1\" TCPPort=\"{NextPort()}\"";
            Assert.True(Ei.LoadSetup("<Document><Params Processor=\"MivoNoGateway\" LocationId=\"loc-mt30s\" ReportingEndpoint=\"Localhostapi\" />" +
                                     $"<Devices><Pinpads SelectedDevice=\"PAX MT30-S\"><MT30S {mt30s} /></Pinpads></Devices></Document>"));
        }

        /// <summary>The TCP port of a terminal no test used yet.</summary>
        public static int NextPort() => Interlocked.Increment(ref _port);

        /// <summary>Takes the setup and loads the driver the way the EI server does.</summary>
        public static IDevice Load(string mt30s = null)
        {
            Setup(mt30s);
            return Ei.TheDevice = BritetecHAL.BritetecHal.LoadAssembly<IDevice>(Ei, "ZalraVex.Mt30S.dll", "ZalraVex.Mt30S.Mt30S");
        }

        /// <summary>
        /// One EI command on the device: a new request's fields, the transaction, the wait for the
        /// driver's thread (result and card-removal check), then what EiManager does after its reply:
        /// complete the duplicate check unless the device reported an error, and drop it.
        /// </summary>
        public static List<PosLinkPaymentResponse> Run(IDevice device, string transType, decimal amount, Action<ITransFields> fields = null)
        {
            var ei = Ei;
            ei.Clear();
            ei.TransFields.TransType = transType;
            ei.TransFields.AmountTotal = amount;
            fields?.Invoke(ei.TransFields);
            try
            {
                return Sent<PosLinkPaymentResponse>(() =>
                {
                    device.DoTransaction();
                    Assert.True(TransactionThread(device)?.Join(30000) ?? true, "the transaction did not end");
                });
            }
            finally
            {
                if (ei.PaxDupChecker != null)
                {
                    if (!((IPax)device).ErrorDetected) ei.PaxDupChecker.CompleteTransaction();
                    ei.PaxDupChecker = null;
                }
            }
        }

        static Thread TransactionThread(object device)
        {
            for (var type = device.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField("_transThread", BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null) return (Thread)field.GetValue(device);
            }
            return null;
        }

        /// <summary>A public driver member that no interface carries, called as its other callers would.</summary>
        public static object Call(object device, string method, params object[] args) =>
            device.GetType().GetMethods().Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(device, args);

        /// <summary>The messages of type T sent while act runs.</summary>
        public static List<T> Sent<T>(Action act)
        {
            var sent = new List<T>();
            var key = new object();
            MessageBus.Receive<T>(key, m => { lock (sent) sent.Add(m); });
            try
            {
                act();
            }
            finally
            {
                MessageBus.UnRegister(key);
            }
            return sent;
        }

        /// <summary>Reports the transaction's result (and the terminal's global id, when given) to TSL as the EI server does after an approval; returns its TSL reference.</summary>
        public static string Report(string transType, PosLinkPaymentResponse response, string globalUid = "")
        {
            var ei = Ei;
            ei.Clear();
            ei.TransFields.TransType = transType;
            ei.ResultsFields.ResultStatus = response.ResultTxt == "OK-PAX";
            ei.ResultsFields.TransactionType = transType;
            ei.ResultsFields.UniqueTransID = response.RefNum;
            ei.ResultsFields.AmountProcessed = decimal.Parse(response.ApprovedAmount) / 100m;
            ei.ResultsFields.ApprovalNumberResult = response.AuthCode;
            ei.ResultsFields.MaskedAccount = "************" + response.BogusAccountNum;
            ei.ResultsFields.DeviceBatchNumber = response.DeviceBatchNumber;
            ei.ResultsFields.DeviceIPAddress = response.IPAddress;
            ei.ResultsFields.PaxGlobalUID = globalUid;
            var tsl = Kernel.Container.GetInstance<ITslClass>();
            tsl.TransactionId = Guid.NewGuid();
            tsl.ExternalTransactionId = tsl.TransactionId.ToString("N").Substring(0, 10);
            tsl.SendData();
            WaitFor(() => tsl.GetTransaction(tsl.ExternalTransactionId) != null);
            return tsl.ExternalTransactionId;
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
}
