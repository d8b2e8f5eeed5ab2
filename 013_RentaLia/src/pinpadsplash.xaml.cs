/*
 * A draggable pinpad splash window. At construction it subscribes to Shutdown messages, which send
 * CancelTransaction and then close the window on its UI thread. Cancel resets the pinpad before
 * closing, and every close path resets devices in the Closing handler. Dispose unregisters from
 * the bus and stops the dispatcher.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using ZalraVex.Interface;
using GalaSoft.MvvmLight.Messaging;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    /// <summary>
    ///     Interaction logic for pinpadsplash.xaml
    /// </summary>
    public partial class PinpadSplash : IPinpadSplash, IDisposable
    {
        private readonly IEasyIntegrator _ei;

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "XamlMessenger is is not valid until the function is run")]
        public PinpadSplash(IEasyIntegrator ei)
        {
            InitializeComponent();
            _ei = ei;
            
            MessageBus.Receive<Shutdown>(this, _ =>
            {
                MessageBus.Send(new CancelTransaction());
                // Shutdown may arrive off the UI thread, and Close needs the window's dispatcher,
                // so the close is queued with BeginInvoke.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Action(Close));
                }
                else
                {
                    Close();
                }
            });
        }

        private void BritetecMessage_OnLoaded(object sender, RoutedEventArgs e)
        {
            btnCancel.Focus();
            Activate();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            _ei.ResetPinpad();
            Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void PinpadSplash_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This runs on every close, including Shutdown and Cancel.
            _ei.ResetDevices();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Unregistering first stops further Shutdown callbacks from reaching this window once
            // its dispatcher stops.
            MessageBus.UnRegister(this);
            Dispatcher.InvokeShutdown();
        }

        #endregion
    }
}
