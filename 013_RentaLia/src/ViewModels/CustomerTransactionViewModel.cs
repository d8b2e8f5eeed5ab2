/*
 * Drives a payment screen for a customer: the user picks a saved payment method, adds a new card,
 * or switches to a one-time transaction. The constructor stores the shared models, subscribes to
 * Shutdown, and builds the views and commands in Initialize. The cancel, one-time and process
 * actions all end in TryCloseScreen and leave their outcome in CustomerTransactionModel: a null
 * SelectedPaymentMethod on cancel, IsOneTimeTransaction set for a one-time transaction. Adding a
 * card opens a nested screen under a temporary transaction type, then reloads the saved payments.
 */
using System.Resources;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using GalaSoft.MvvmLight.CommandWpf;
using IOC;
using Messaging;
using Messaging.Messages;
using SimpleInjector.Lifestyles;

namespace RentaLia.ViewModels
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;

    public class CustomerTransactionViewModel : BritetecScreenViewModel, ICustomerTransactionViewModel
    {
        #region Ctor
        public CustomerTransactionViewModel(
            IEasyIntegrator easyIntegrator,
            TransactionModel transactionModel,
            SavedPaymentsModel paymentsModel,
            CustomerTransactionModel customerTransactionModel,
            AmountModel amountModel
            ) : base(easyIntegrator, transactionModel, Dispatcher.CurrentDispatcher)
        {
            PaymentsModel = paymentsModel;
            CustomerTransactionModel = customerTransactionModel;
            AmountModel = amountModel;

            // On shutdown it broadcasts CancelTransaction to other listeners, then cancels
            // locally, which clears the selection before the screen closes.
            MessageBus.Receive<Shutdown>(this, _ =>
            {
                MessageBus.Send(new CancelTransaction());
                CancelTransaction();
            });

            Initialize();            
        }
        #endregion

        #region Private Methods
        private void Initialize()
        {
            OptionInfoControl = Kernel.Container.GetInstance<ICustomerInfoView>();
            SummaryControl = Kernel.Container.GetInstance<ISaleSummaryView>();
            InputControl = Kernel.Container.GetInstance<IPaymentMethodSelectionView>();

            var customer = this.EasyIntegrator.Customer;

            // The ADD CARD and ONE TIME TRANS sub-actions are added only when the customer's
            // security fields do not prevent them; with both prevented, neither button exists.
            if (!customer.securityFields.PreventAddAccount)
            {
                SubActionCommands.Add("ADD CARD", new RelayCommand(AddPaymentMethod));
            }

            if (!customer.securityFields.PreventOneTimeTransaction)
            {
                SubActionCommands.Add("ONE TIME TRANS", new RelayCommand(OneTimeTransaction));
            }

            // Return transaction types show the amount in red; other types keep the model's
            // existing color.
            if(Trans.isReturn(EasyIntegrator.TransFields.TransType))
                AmountModel.AmountTextColor = Brushes.Red;
            CancelCommand = new RelayCommand(CancelTransaction);
            // Process can run only while a payment method is selected, so a cancelled or empty
            // selection cannot be processed.
            ProcessCommand = new RelayCommand(ProcessTransaction, () => CustomerTransactionModel.SelectedPaymentMethod != null);
        }

        private void AddPaymentMethod()
        {
            // The nested dialog is shown inside InStaThread because WPF windows need an STA
            // thread.
            base.InStaThread(() =>
                {
                    var saveNow = false;
                    var originalTranType = EasyIntegrator.TransFields.TransType;

                    // The transaction type is switched to AddCreditPayment only while the nested
                    // screen is open and is restored below, so the outer transaction keeps its
                    // original type.
                    EasyIntegrator.TransFields.TransType = "AddCreditPayment";

                    // With no scope active, a thread scope is opened so the container can resolve
                    // the scoped IBritetecScreen and dispose it with the scope. Inside an existing
                    // scope the screen is built directly, and its message-bus registration and
                    // view model are released by hand.
                    if (Kernel.Container.Options.DefaultScopedLifestyle.GetCurrentScope(Kernel.Container) == null)
                    {
                        using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
                        {
                            var britetecScreen = Kernel.Container.GetInstance<IBritetecScreen>();
                            britetecScreen.ShowDialog();
                            saveNow = britetecScreen.DialogResult == true;
                        }
                    }
                    else
                    {
                        var britetecScreen = new BritetecScreen(Kernel.Container.GetInstance<BritetecViewModelFactory>());
                        britetecScreen.ShowDialog();
                        saveNow = britetecScreen.DialogResult == true;
                        Messaging.MessageBus.UnRegister(britetecScreen);
                        britetecScreen.ViewModel.Dispose();
                    }

                    EasyIntegrator.TransFields.TransType = originalTranType;

                    // Only when the dialog returned true are saved payments reloaded and the
                    // default method preselected, which also enables Process.
                    if (saveNow)
                    {
                        PaymentsModel.Initialize(EasyIntegrator);
                        CustomerTransactionModel.SelectedPaymentMethod = PaymentsModel.DefaultPaymentMethod;
                    }
                });
        }

        private void OneTimeTransaction()
        {
            CustomerTransactionModel.IsOneTimeTransaction = true;
            TryCloseScreen();
        }

        private void CancelTransaction()
        {
            // Clearing the selection leaves no payment method for the caller to read after the
            // screen closes.
            CustomerTransactionModel.SelectedPaymentMethod = null;
            TryCloseScreen();
        }
        
        private void ProcessTransaction()
        {
            // Process only closes the screen; the chosen method stays in CustomerTransactionModel
            // for the caller.
            TryCloseScreen();
        }
        #endregion

        #region Properties
        private SavedPaymentsModel _PaymentsModel;
        public SavedPaymentsModel PaymentsModel
        {
            get => this._PaymentsModel;
            set
            {
                // Setters skip notification when the value is equal, so reassigning the same model
                // raises no PropertyChanged.
                if (Equals(this._PaymentsModel, value)) return;
                this._PaymentsModel = value;
                this.OnPropertyChanged(nameof(PaymentsModel));
            }
        }
        
        private CustomerTransactionModel _CustomerTransactionModel;
        
        public CustomerTransactionModel CustomerTransactionModel
        {
            get => this._CustomerTransactionModel;
            set
            {
                if (Equals(this._CustomerTransactionModel, value)) return;
                this._CustomerTransactionModel = value;
                this.OnPropertyChanged(nameof(CustomerTransactionModel));
            }
        }
        
        private AmountModel _AmountModel;
        
        public AmountModel AmountModel
        {
            get => this._AmountModel;
            set
            {
                if (Equals(this._AmountModel, value)) return;
                this._AmountModel = value;
                this.OnPropertyChanged(nameof(AmountModel));
            }
        }
        #endregion
    }
}
