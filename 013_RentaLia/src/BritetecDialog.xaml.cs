/*
 * A WPF dialog window that hosts a view model resolved from the IOC container and closes itself
 * when a CloseAlertWindow message arrives on the message bus. SetViewModel replaces any previous
 * view model and wires the view model's ActivateWindow and CloseScreen events to this window. On
 * load the window brings itself to the foreground and then raises DialogLoaded. Dispose
 * unregisters from the bus and disposes the current view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using IOC;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for BritetecDialog.xaml
    /// </summary>
    public partial class BritetecDialog : Window, IBritetecDialog
    {

        private IBritetecDialogViewModel _viewModel;

        public BritetecDialog()
        {
            InitializeComponent();

            MessageBus.Receive<CloseAlertWindow>(this, x =>
            {
                // The message may arrive on a non-UI thread, and Close must run on the window's
                // thread, so in that case it is queued through the dispatcher.
                if (this.Dispatcher.CheckAccess())
                    this.Close();
                else
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)Close);
            });
        }

        private void OnDrag(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        
        private void ActivateWindow(object sender)
        {
            this.Activate();
            WindowsHelper.ForceForegroundWindow(this);
        }

        private void CloseScreen(object a)
        {
            this.Close();
        }

        public void Dispose()
        {
            Messaging.MessageBus.UnRegister(this);
            _viewModel.Dispose();
        }

        public TViewModel SetViewModel<TViewModel>() where TViewModel : class, IBritetecDialogViewModel
        {
            // The old view model's events are unhooked before it is disposed, so it can no longer
            // activate or close this window.
            if (_viewModel != null)
            {
                _viewModel.ActivateWindow -= this.ActivateWindow;
                _viewModel.CloseScreen -= this.CloseScreen;
                _viewModel.Dispose();
            }

            var viewModel = Kernel.Container.GetInstance<TViewModel>();

            _viewModel = viewModel;
            this.DataContext = _viewModel;

            _viewModel.ActivateWindow += this.ActivateWindow;
            _viewModel.CloseScreen += this.CloseScreen;

            // The progress button wins when both commands exist; if neither exists, focus is left
            // unchanged.
            if (_viewModel.ProgressButtonCommand != null)
                this.btnProgress.Focus();
            else if(_viewModel.ActionButtonCommand != null)
                this.btnAction.Focus();

            return viewModel;
        }

        public event DialogLoaded DialogLoaded;

        private void BritetecDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            ActivateWindow(null);

            // Copying the event to a local keeps the null check and the call on the same delegate,
            // and posting it to the dispatcher runs subscribers after the Loaded handling
            // finishes.
            DialogLoaded handler = DialogLoaded;
            if (handler != null)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => handler(this)));
        }
    }
}
