using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Messaging;
using Messaging.Messages;
using RentaLia.Interfaces;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    // The hub's members the EI server (013) uses besides the transaction commands: its state, the
    // swipe reader, the processing dialog and the log grabber's settings.
    public partial class EasyIntegrator
    {
        private const string LOG_GRABBER_CONFIG = "LogGrabber.config";
        private const string PROXY_MOVER = "ProxyMover.exe";
        private const int SHORTEST_CARD_NUMBER = 12;

        public int Port { get; set; }
        public string ProxyVersion { get; private set; } = "";
        public Socket EiSocket { get; private set; }
        public bool IsTestModeSecurity { get; set; }
        public bool IgnoreDevice { get; set; }
        public Action PostAction { get; set; }
        public ICertificateFields CertificateFields => _certificateFields ?? (_certificateFields = new CertificateFields(this));
        private ICertificateFields _certificateFields;

        public string CompanyName { get; set; }
        public string CompanyLocation { get; set; }
        public string CompanyAddress1 { get; set; }
        public string CompanyAddress2 { get; set; }
        public string CompanyCity { get; set; }
        public string CompanyState { get; set; }
        public string CompanyZip { get; set; }
        public DateTime? CompanyClosingTime { get; set; }

        /// <summary>
        /// The version, processor, PIN pad and location, "TEST" added in test mode; for example
        /// "4.2.0 | MivoNoGateway | Mt30S | Loc 123".
        /// </summary>
        public string SetupQuickInfo
        {
            get
            {
                var parts = new List<string> { Version, ConfigFields.Processor, TheSelectedPinPad.ToString() };
                if (!string.IsNullOrWhiteSpace(ConfigFields.LocationId)) parts.Add("Loc " + ConfigFields.LocationId);
                if (CommunicationFields.InTestMode) parts.Add("TEST");
                return string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
            }
        }

        /// <summary>
        /// ProxyMover (beside the EI server, in its install folder) puts the POS proxy DLL and
        /// CIPCMD.exe in place again; its argument is the application folder above the install
        /// folder.
        /// </summary>
        public IEnumerable<ProcessStartInfo> InstallVerificationProcesses
        {
            get
            {
                var installFolder = Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var applicationFolder = Path.GetDirectoryName(installFolder) ?? installFolder;
                yield return new ProcessStartInfo(Path.Combine(installFolder, PROXY_MOVER), "\"" + applicationFolder + "\"");
            }
        }

        public void SetSocket(Socket socket)
        {
            EiSocket = socket;
        }

        public void SetProxyVersion(string proxyVersion)
        {
            ProxyVersion = proxyVersion ?? "";
        }

        public bool IsApproved()
        {
            return ResultsFields.ResultStatus;
        }

        /// <summary>
        /// Reads the swipe (or keyed number) into TransFields. A swipe becomes the transaction's
        /// account data and its name, expiry date and number are sent to the card-entry screen;
        /// for both, the card type is sent. False when no card number of at least 12 digits is in it.
        /// </summary>
        public bool ParseSwipe(string swipe)
        {
            if (string.IsNullOrWhiteSpace(swipe)) return false;
            ZalraVex.Interface.Swipe.normalize(ref swipe);
            TransFields.processSwipe(swipe);
            var account = TransFields.acct;
            if (string.IsNullOrEmpty(account) || account.Length < SHORTEST_CARD_NUMBER) return false;

            if (!ZalraVex.Interface.Swipe.isManualEntry(swipe))
            {
                TransFields.AccountData = swipe;
                TransFields.isSwipe = true;
                TransFields.wasSwipeEncrypted = ZalraVex.Interface.Swipe.wasSwipeEncrypted(swipe);
                Swipe = swipe;
                MessageBus.Send(new UpdateBillingName { BillingName = TransFields.BillingName });
                MessageBus.Send(new UpdateExpDate { ExpDate = TransFields.AccountExpirationDate });
                MessageBus.Send(new UpdateCardNumber { CardNumber = account });
            }
            MessageBus.Send(new UpdateCardType { CardType = account.GetCardType(true) });
            return true;
        }

        /// <summary>
        /// Shows the "Processing" dialog on its own STA thread until CloseProgressWindow (sent when
        /// the request ends) closes it; not for transactions marked dontShowProcessing.
        /// </summary>
        public void ShowProcessingDialog()
        {
            if (TransFields.dontShowProcessing) return;
            var thread = new Thread(() =>
            {
                try
                {
                    using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                    using (var dialog = IOC.Kernel.Container.GetInstance<IBritetecDialog>())
                    {
                        dialog.SetViewModel<IProgressViewModel>();
                        dialog.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                    Log.log("Exception in EasyIntegrator.ShowProcessingDialog : " + e.Message, Verbosity.Exceptions);
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Writes the log grabber's settings (which computer at which location, test or
        /// production) beside the logs it collects: LogGrabber.config in the GalriNex log folder.
        /// </summary>
        public void CreateLogGrabberConfig(string locationId, string computerId, bool isTest)
        {
            try
            {
                var logFolder = Path.GetDirectoryName(HardwareLibrary.Log.LogPath);
                Directory.CreateDirectory(logFolder);
                var doc = new XmlDocument();
                var settings = (XmlElement)doc.AppendChild(doc.CreateElement("configuration")).AppendChild(doc.CreateElement("appSettings"));
                void Add(string key, string value)
                {
                    var add = (XmlElement)settings.AppendChild(doc.CreateElement("add"));
                    add.SetAttribute("key", key);
                    add.SetAttribute("value", value ?? "");
                }
                Add("LocationId", locationId);
                Add("ComputerId", computerId);
                Add("IsTest", isTest.ToString());
                Add("LogFolder", logFolder);
                doc.Save(Path.Combine(logFolder, LOG_GRABBER_CONFIG));
            }
            catch (Exception e)
            {
                Log.log("Exception in EasyIntegrator.CreateLogGrabberConfig : " + e.Message, Verbosity.Exceptions);
            }
        }
    }
}
