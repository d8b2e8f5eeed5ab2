/*
 * Shows the view model from the injected factory in a draggable window and exposes it through
 * several screen interfaces. The constructor connects the view model's CloseScreen, ActivateWindow
 * and MoveNextFocus events to window actions and makes it the DataContext. If the factory returns
 * null, it instead posts an error on the message bus and closes. IBritetecScreen results come from
 * the view model's WindowResult. The two typed IView views cast the same view model and throw when
 * it lacks the requested interface. Closing runs the view model's WindowClosingCommand when
 * allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RentaLia.Interfaces;
using Messaging.Messages;
using ZalraVex.Interface;
using Messaging;
using WindowsHelper = ZalraVex.Interface.WindowsHelper;


namespace RentaLia
{
    /// <summary>
    /// Interaction logic for BritetecScreen.xaml
    /// </summary>
    public partial class BritetecScreen : Window, IBritetecScreen, IDisposable, IProcessEMV, ICustomerTransaction,
        IView<ICustomerTransactionViewModel>, IResultsWindow, IView<IResultsWindowViewModel>
    {
        public BritetecScreen(IBritetecViewModelFactory viewModelFactory)
        {
            InitializeComponent();

            ViewModel = viewModelFactory.GetViewModel();

            if (ViewModel == null)
            {
                Messaging.MessageBus.Send(new ShowExceptionMessage { Message = "Could not launch Britetec Screen." });
                Close();
            }
            else
            {
                ViewModel.CloseScreen += _ => Close();
                ViewModel.ActivateWindow += _ => ActivateWindow();
                ViewModel.MoveNextFocus += MoveToNextFocusableItem;
                DataContext = ViewModel;
            }

            // Runs on both paths, including right after Close when no view model was obtained.
            StaticMethods.DisableWPFTabletSupport();
        }

        public IBritetecScreenViewModel ViewModel { get; set; }
        /// <summary>
        /// Reports the view model's result, not Window.DialogResult, so callers see whatever the
        /// view model set before closing.
        /// </summary>
        bool? IBritetecScreen.DialogResult => ViewModel.WindowResult;

        bool? IBritetecScreen.ShowDialog()
        {
            ShowDialog();
            return ViewModel.WindowResult;
        }

        private void MoveToNextFocusableItem()
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

            // Nothing moves when no UIElement currently holds keyboard focus.
            if (Keyboard.FocusedElement is UIElement keyboardFocus)
            {
                keyboardFocus.MoveFocus(tRequest);
            }
        }

        private void ActivateWindow()
        {
            Activate();

            Messaging.MessageBus.Send(new ScreenLocation { Top = this.Top, Left = this.Left, Width= this.Width, Height = this.Height });
            WindowsHelper.ForceForegroundWindow(this);
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so other buttons never start a drag.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void BritetecScreen_OnClosing(object sender, EventArgs e)
        {
            // Tolerates a missing view model or command; the command runs with a null parameter
            // only when CanExecute(null) is true.
            if (ViewModel?.WindowClosingCommand is {} windowClosingCommand && windowClosingCommand.CanExecute(null))
            {
                windowClosingCommand.Execute(null);
            }
        }

        public void Dispose()
        {
            Messaging.MessageBus.UnRegister(this);
            ViewModel?.Dispose();
            // Runs last, after unregistering and disposing the view model; once the dispatcher is
            // shut down this window's thread stops processing work.
            this.Dispatcher.InvokeShutdown();
        }

        void IBritetecScreen.Close() => Close();

        Dispatcher IBritetecScreen.Dispatcher => this.Dispatcher;

        bool IBritetecScreen.Activate() => Activate();

        double IBritetecScreen.Top => Top;

        double IBritetecScreen.Left => Left;

        /// <summary>
        /// A view model from CustomerTransactionViewModelFactory implements
        /// ICustomerTransactionViewModel and is returned as is; any other type makes this getter
        /// throw.
        /// </summary>
        ICustomerTransactionViewModel IView<ICustomerTransactionViewModel>.ViewModel => ViewModel switch
        {
            ICustomerTransactionViewModel viewModel => viewModel,
            _ => throw new InvalidOperationException("Viewmodel is not an ICustomerTransaction.")
        };

        IResultsWindowViewModel IView<IResultsWindowViewModel>.ViewModel => ViewModel switch
        {
            IResultsWindowViewModel viewModel => viewModel,
            _ => throw new InvalidOperationException("Viewmodel is not an IResultsWindow.")
        };

        /// <summary>
        /// These three return Window.ShowDialog's own result, unlike IBritetecScreen.ShowDialog.
        /// </summary>
        bool? IProcessEMV.ShowDialog() => ShowDialog();

        bool? ICustomerTransaction.ShowDialog() => ShowDialog();

        bool? IResultsWindow.ShowDialog() => ShowDialog();
    }
}
