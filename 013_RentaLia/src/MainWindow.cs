/*
 * Runs the server's status window. It registers Reply as the static request delegate of a
 * Communications listener on the integrator's port. Reply passes each request to EiManager, counts
 * it and shows progress in labels. Every label update goes through the control's Dispatcher, so it
 * can be made from any thread. Minimizing hides the window behind a tray icon. Both the Shutdown
 * button and closing the window go through AskToClose, which asks for confirmation while
 * Communications is busy and then tears down the device, listener and socket.
 */
#pragma warning disable 1591

namespace RentaLia {
    using System;
    using System.ComponentModel;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Xml;
    using ZalraVex.Interface;
    using RentaLia.Interfaces;
    using Messaging;
    using Messaging.Messages;
    using SimpleInjector.Lifestyles;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window {
        private readonly IEasyIntegrator _easyIntegrator;
        private static Communications _communications;
        private readonly EiManager _eiManager;
        private int _undelivered;
        private bool _close;
        private int _transactions;
        private readonly System.Windows.Forms.NotifyIcon _notifyIcon = new System.Windows.Forms.NotifyIcon();
        /// <summary>
        /// Starts as 8000 plus the Windows session id, but the constructor replaces it with the
        /// integrator's port before Window_Loaded starts listening.
        /// </summary>
        private static int _port = 8000 + System.Diagnostics.Process.GetCurrentProcess().SessionId;
        /// <summary>
        /// Holds the stripped text of the request in progress, so AskToClose can name its command
        /// in the confirmation prompt; Reply empties it when it finishes.
        /// </summary>
        private static string _request = "";
        internal static bool Busy = false;

        /// <summary>
        /// Updates the label directly on the UI thread, or queues the update on the label's
        /// dispatcher from any other thread; the queued lambda reads the field when it runs, so it
        /// shows the latest value.
        /// </summary>
        public int Transactions {
            get { return _transactions; }
            set {
                _transactions = value;
                if (!lblRequestsProcessed.Dispatcher.CheckAccess())
                    lblRequestsProcessed.Dispatcher.BeginInvoke(new Action(() => {
                        lblRequestsProcessed.Content = _transactions.ToString();
                    }));
                else
                    lblRequestsProcessed.Content = _transactions.ToString();
            }
        }

        public int Undelivered {
            get { return _undelivered; }
            set {
                _undelivered = value;
                if (!lblUndeliveredRequests.Dispatcher.CheckAccess())
                    lblUndeliveredRequests.Dispatcher.BeginInvoke(new Action(() => {
                        lblUndeliveredRequests.Content = _undelivered.ToString();
                    }));
                else
                    lblUndeliveredRequests.Content = _undelivered.ToString();
            }
        }

        public void PleaseClose() {
            Close();
        }

        public MainWindow(IEasyIntegrator easyIntegrator) {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();
            _eiManager = new EiManager();
            // Overwrites the static default, so every window instance listens on the integrator's
            // port.
            _port = easyIntegrator.Port;
            lblPort.Content = _port.ToString();
            lblRequestsProcessed.Content = "0";
            lblVersion.Content = easyIntegrator.Version;
            lblLaunched.Content = "Launched on " + DateTime.Now.ToString();
            _notifyIcon.BalloonTipTitle = "Listening on port " + _port.ToString();
            _notifyIcon.BalloonTipText = "Listening on port " + _port.ToString();
            _notifyIcon.Text = "Listening on port " + _port.ToString();
            _notifyIcon.Icon = Properties.Resources.EIServer;
            _notifyIcon.Visible = true;
            _notifyIcon.DoubleClick += (sender, args) => {
                Show();
                WindowState = WindowState.Normal;
            };
            if (!lblState.Dispatcher.CheckAccess())
                lblState.Dispatcher.BeginInvoke(new Action(() => {
                    lblState.Content = "Waiting";
                }));
            else
                lblState.Content = "Waiting";
            Left = 10d;
            Top = 10d;
            MessageBus.Send(new LogMessage { Text = "Start EIServer" });
        }

        /// <summary>
        /// A minimized window leaves the taskbar; the tray icon's double-click handler shows it
        /// again and restores the Normal state.
        /// </summary>
        protected override void OnStateChanged(EventArgs e) {
            if (WindowState == WindowState.Minimized)
                Hide();
            base.OnStateChanged(e);
        }

        private void btnHide_Click(object sender, RoutedEventArgs e) {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The button stays disabled with a wait cursor while AskToClose decides; if the user
        /// declines, AskToClose restores both.
        /// </summary>
        private void btnShutdown_Click(object sender, RoutedEventArgs e) {
            if (!btnShutdown.Dispatcher.CheckAccess())
                btnShutdown.Dispatcher.BeginInvoke(new Action(() => btnShutdown.IsEnabled = false));
            else
                btnShutdown.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
            AskToClose();
        }

        /// <summary>
        /// Returns the root element's Command attribute, so &lt;Request Command="Sale"/&gt; gives
        /// "Sale" and a missing attribute gives an empty string. Any failure in validation or
        /// parsing is logged and returned as "Unknown", so the status label and the close prompt
        /// still get text.
        /// </summary>
        private static string GetCommand(string xml) {
            try {
                xml = EiManager.validateXml(xml);
                // With a null resolver, LoadXml does not fetch external DTDs or entities.
                var document = new XmlDocument { XmlResolver = null };
                document.LoadXml(xml);
                return document.DocumentElement.GetAttribute("Command");
            } catch (Exception e) {
                MessageBus.Send(new LogMessage { Text = string.Format("Exception in MainWindow.GetCommand : {0}", e.Message) });
                return "Unknown";
            }
        }

        private static void UpdateLabel(ContentControl lbl, string content) {
            if (!lbl.Dispatcher.CheckAccess())
                lbl.Dispatcher.BeginInvoke(new Action(() => {
                    lbl.Content = content;
                }));
            else
                lbl.Content = content;
        }

        private string Reply(string query) {
            // Removes control characters U+0000 to U+001F, including tab, CR and LF, so
            // "<R>\r\n</R>" becomes "<R></R>". The log below records the unstripped query.
            _request = Regex.Replace(query, "[\0-\u001F]", "");
            UpdateLabel(lblState, "Processing " + GetCommand(_request));
            Busy = true;
            MessageBus.Send(new LogMessage { Text = query });
            string response = _eiManager.query(_request);
            MessageBus.Send(new LogMessage { Text = response });
            // These resets happen only when query returns; if it throws, _request, the state label
            // and Busy keep their processing values.
            _request = "";
            UpdateLabel(lblState, "Waiting");
            Busy = false;
            // The increment goes through the setter, so the processed-count label follows.
            Transactions++;
            return response;
        }

        /// <summary>
        /// Sets _close for Window_Closing. Here stop true means go ahead and shut down.
        /// </summary>
        private void AskToClose() {
            try {
                bool stop = false;
                // A prompt appears only while Communications reports busy. The dialog runs through
                // RunSta inside a thread-scoped container scope, and question.Result becomes stop.
                if (Communications.IsBusy) {
                    Interfaces.Utilities.ThreadGuard.RunSta(new Action(() => {
                        using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container)) {
                            IBritetecDialog dialog = IOC.Kernel.Container.GetInstance<IBritetecDialog>();
                            IBritetecQuestionDialogViewModel question = dialog.SetViewModel<IBritetecQuestionDialogViewModel>();
                            question.Title = "System Processing";
                            question.Message = "System Processing Request " + GetCommand(_request) + ". Close?";
                            dialog.ShowDialog();
                            stop = question.Result;
                        }
                    }));
                } else {
                    stop = true;
                }
                // Declining undoes the disabled button and wait cursor from btnShutdown_Click, and
                // leaves _close false so the window stays open.
                if (!stop) {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (!btnShutdown.Dispatcher.CheckAccess())
                        btnShutdown.Dispatcher.BeginInvoke(new Action(() => btnShutdown.IsEnabled = true));
                    else
                        btnShutdown.IsEnabled = true;
                    _close = false;
                    return;
                }
                // Teardown order: reset the device, ask Communications to stop, broadcast
                // Shutdown, close the socket, remove the tray icon, stop listening, then clear the
                // busy flag and allow the close.
                if (_easyIntegrator.TheDevice != null)
                    _easyIntegrator.TheDevice.HardReset();
                Communications.requestToStop("Closed by User", true, true);
                MessageBus.Send(new Shutdown());
                if (_eiManager.Ei.EiSocket != null)
                    _eiManager.Ei.EiSocket.Close();
                _notifyIcon.Dispose();
                Communications.stopListening();
                Communications.IsBusy = false;
                _close = true;
            } catch (Exception m) {
                // On any failure the exception is logged, the tray icon is disposed and Close is
                // called; Close raises Window_Closing, which runs AskToClose again.
                _eiManager.Ei.Log.log(string.Format("Exception in MainWindow.AskToClose : {0}", m.Message), Verbosity.Info);
                _notifyIcon.Dispose();
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            _communications = new Communications(this, _eiManager);
            // Reply is registered as the static request delegate before listening begins on _port.
            Communications.requestDelegate = new Communications.RequestDelegate(Reply);
            _communications.startListening(_port);
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            AskToClose();
            // The close is cancelled unless AskToClose has set _close.
            e.Cancel = !_close;
        }
    }
}

#pragma warning restore 1591
