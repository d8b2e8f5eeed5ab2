/*
 * Drives the grid of a customer's saved payment methods, with per-row commands to delete a method,
 * rename it, update its expiration date and run an AVS/CVV check. Each command takes the row's
 * PaymentMethod, calls the customer API through the integrator and keeps the shared
 * SavedPaymentsModel in step. Prompts and result dialogs are resolved from the container on an STA
 * thread inside a thread-scoped lifestyle scope. A change to the model's default method is pushed
 * to the server through a PropertyChanged handler that Dispose removes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using GalaSoft.MvvmLight.CommandWpf;
using Messaging;
using Messaging.Messages;
using SimpleInjector.Lifestyles;
using IOC;

namespace RentaLia.ViewModels
{
    public class SavedPaymentMethodsGridViewModel : ViewModelBase, ISavedPaymentMethodsGridViewModel
    {
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private SavedPaymentsModel paymentsModel;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private TransactionModel transactionModel;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private ICommand updateNameCommand;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private ICommand deletePaymentCommand;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private ICommand testAvsCommand;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private ICommand updateExpirationDateCommand;

        /// <summary>
        /// Customer API and transaction settings used by every command.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;

        public SavedPaymentsModel PaymentsModel
        {
            get => paymentsModel;
            private set
            {
                if ( Equals( paymentsModel, value ) ) return;
                paymentsModel = value;
                RaisePropertyChanged( () => PaymentsModel );
            }
        }

        public TransactionModel TransactionModel
        {
            get => transactionModel;
            set
            {
                if ( Equals( transactionModel, value ) ) return;
                transactionModel = value;
                RaisePropertyChanged( () => TransactionModel );
            }
        }

        public ICommand UpdateNameCommand
        {
            get => updateNameCommand;
            set
            {
                if ( Equals( updateNameCommand, value ) ) return;
                updateNameCommand = value;
                RaisePropertyChanged( () => UpdateNameCommand );
            }
        }


        public ICommand DeletePaymentCommand
        {
            get => deletePaymentCommand;
            set
            {
                if ( Equals( deletePaymentCommand, value ) ) return;
                deletePaymentCommand = value;
                RaisePropertyChanged( () => DeletePaymentCommand );
            }
        }

        public ICommand TestAvsCommand
        {
            get => testAvsCommand;
            set
            {
                if ( Equals( testAvsCommand, value ) ) return;
                testAvsCommand = value;
                RaisePropertyChanged( () => TestAvsCommand );
            }
        }

        public ICommand UpdateExpirationDateCommand
        {
            get => updateExpirationDateCommand;
            set
            {
                if ( Equals( updateExpirationDateCommand, value ) ) return;
                updateExpirationDateCommand = value;
                RaisePropertyChanged( () => UpdateExpirationDateCommand );
            }
        }

        public SavedPaymentMethodsGridViewModel( IEasyIntegrator easyIntegrator, SavedPaymentsModel savedPaymentsModel, TransactionModel transactionModel )
            : base( System.Windows.Threading.Dispatcher.CurrentDispatcher )
        {
            PaymentsModel  = savedPaymentsModel;
            TransactionModel = transactionModel;
            // This subscription lets a default chosen in the grid reach the server; Dispose
            // removes the handler again.
            PaymentsModel.PropertyChanged += OnPaymentsModelChanged;

            // The commands are generic over PaymentMethod, so the bound command parameter must be
            // the row's method.
            DeletePaymentCommand  = new RelayCommand<PaymentMethod>( DeletePayment );
            TestAvsCommand        = new RelayCommand<PaymentMethod>( TestAvs );
            UpdateExpirationDateCommand = new RelayCommand<PaymentMethod>( UpdateExpirationDate );
            UpdateNameCommand     = new RelayCommand<PaymentMethod>( UpdatePaymentNameMethod );
            _easyIntegrator       = easyIntegrator;
        }

        private void OnPaymentsModelChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // Only DefaultPaymentMethod changes are acted on; changes to other model properties
            // are ignored.
            switch ( e.PropertyName )
            {
                case nameof( PaymentsModel.DefaultPaymentMethod ):
                {
                    SaveDefaultPayment();
                    break;
                }
            }
        }

        private void SaveDefaultPayment()
        {
            var defaultPaymentMethod = PaymentsModel.DefaultPaymentMethod;
            // A null default is not sent to the server, for example after the last method of a
            // list is deleted.
            if ( defaultPaymentMethod != null ) _easyIntegrator.Customer.setAsDefault( defaultPaymentMethod.MethodID );
        }

        private void UpdateExpirationDate( PaymentMethod method )
        {
            // The call combines the integrator's current CustomerRef with the row's method ID.
            var success = _easyIntegrator.Customer.UpdateExpirationDate( _easyIntegrator.Customer.CustomerRef, method.MethodID );
            if ( !success )
            {
                Messaging.MessageBus.Send( new ShowAlertMessage() { Message = "Could not update expiration date." } );
                return;
            }

            // On success both lists are emptied before Initialize is called with the integrator,
            // so entries from before the update are not left beside what it loads.
            PaymentsModel.CreditPaymentMethods.Clear();
            PaymentsModel.AchPaymentMethods.Clear();
            PaymentsModel.Initialize( _easyIntegrator );
        }

        private void TestAvs( PaymentMethod method )
        {
            // Declared outside the try so finally can reach it; it stays null if request setup
            // throws, which is why Revert is called null-conditionally.
            IConfigReverter reverter = null;
            try
            {
              var request = new CustomerTransactionRequest();
              // The check is an auth-only charge of 0.05 against the saved method; AmountSpecified
              // marks the amount as present in the request.
              request.Details = new TransactionDetail() { Amount = 0.05m, AmountSpecified = true };

              var customer = _easyIntegrator.Customer.CustomerObject;
              // Each tracked value is recorded before any change below, so finally can restore all
              // five. CustomerRef is recorded as well, so its value is restored after the customer
              // transaction.
              reverter = new ConfigReverter();
              reverter.Track( _easyIntegrator, ei => ei.IgnoreDevice );
              reverter.Track( _easyIntegrator.ConfigFields, configFields => configFields.ScreenNumber );
              reverter.Track( _easyIntegrator, ei => ei.SilentDevice );
              reverter.Track( _easyIntegrator.TransFields, transFields => transFields.dontShowProcessing );
              reverter.Track( _easyIntegrator.Customer, cust => cust.CustomerRef );

              // These four overrides apply only to this check, because the reverter restores the
              // earlier values.
              _easyIntegrator.SilentDevice = true;
              _easyIntegrator.ConfigFields.ScreenNumber = 0;
              _easyIntegrator.IgnoreDevice = true;
              _easyIntegrator.TransFields.dontShowProcessing = true;

              // Runs an AuthOnly transaction for the customer's CustNum against the row's method
              // ID.
              var response = _easyIntegrator.Customer.runCustomerTransaction( customer.CustNum, request, "AuthOnly", method.MethodID );

              // The result dialog is built in a thread-scoped container scope on an STA thread, as
              // WPF windows require.
              InStaThread(()=>
              {
                  using( ThreadScopedLifestyle.BeginScope( Kernel.Container ) )
                  {
                      var dialog = Kernel.Container.GetInstance<IBritetecDialog>();
                      var vm     = dialog.SetViewModel<ICvvResponseDialogViewModel>();
                      // These assignments overwrite the values the dialog's constructor copied
                      // from ResultsFields, and SetDialogType(Info) replaces Save and Cancel with
                      // a single Ok.
                      vm.AvsResponseCode    = response.AvsResultCode;
                      vm.AvsResponseMessage = response.AvsResult;
                      vm.CvvResponseCode    = response.CardCodeResultCode;
                      vm.CvvResponseMessage = response.CardCodeResult;
                      vm.SetDialogType( DialogType.Info );
                      dialog.ShowDialog();
                  }
              } );

              // For result code "A", the authorization's RefNum becomes the reference that
              // GenericVoid uses, so the test charge is voided; other codes skip the void.
              if ( response.ResultCode.Equals( "A" ) )
              {
                _easyIntegrator.TransFields.UniqueTransRef = response.RefNum;
                _easyIntegrator.GenericVoid();
              }

              // Revert runs in the finally block, so the settings changed above are restored
              // whether every step succeeds or the catch shows an error.
            }
            catch ( Exception e )
            {
                // Any failure, including one from the dialog or the void, is reported through the
                // message bus instead of propagating out of the command.
                Messaging.MessageBus.Send( new ShowException() { Exception = e } );
            }
            finally
            {
                reverter?.Revert();
            }
        }

        private void DeletePayment( PaymentMethod method )
        {
            bool deletePayment = false;
            // The answer is captured inside the STA callback and read after it; it stays false
            // unless the user confirmed.
            InStaThread(()=>
            {
                using( ThreadScopedLifestyle.BeginScope( Kernel.Container ) )
                {
                    var dialog = Kernel.Container.GetInstance<IBritetecDialog>();
                    var vm     = dialog.SetViewModel<IBritetecQuestionDialogViewModel>();
                    vm.Title     = "Select";
                    vm.Message   = $"Delete payment {method.MethodID}?";
                    dialog.ShowDialog();

                    deletePayment = vm.Result;
                }
            });

            if ( deletePayment )
            {
                _easyIntegrator.Customer.deletePaymentMethod( method.MethodID );
                // The method is removed from the list that matches the transaction's payment type:
                // Credit uses the credit list, and any other type uses the ACH list.
                var list = TransactionModel.PaymentType == PaymentType.Credit ? PaymentsModel.CreditPaymentMethods : PaymentsModel.AchPaymentMethods;
                list.Remove( method );
                // Reference equality means only the very same object as the current default
                // counts. The replacement is the first remaining entry, or null when the list is
                // now empty, and SaveDefaultPayment skips a null default.
                if ( ReferenceEquals( PaymentsModel.DefaultPaymentMethod, method ) )
                {
                  PaymentsModel.DefaultPaymentMethod = list.FirstOrDefault();
                }
            }
        }

        private void UpdatePaymentNameMethod( PaymentMethod method )
        {
            string newName = "";
            bool update = false;
            InStaThread(()=>
            {
                using( ThreadScopedLifestyle.BeginScope( Kernel.Container ) )
                {
                    var dialog = Kernel.Container.GetInstance<IBritetecDialog>();
                    var setupDialog = dialog.SetViewModel<IUpdatePaymentNameDialogViewModel>();
                    // Both fields start as the current name; UpdatedName holds the user's edit and
                    // is read back after the dialog closes.
                    setupDialog.UpdatedName = method.MethodName;
                    setupDialog.PaymentName = method.MethodName;
                    dialog.ShowDialog();

                    newName = setupDialog.UpdatedName;
                    // A null DialogResult counts as false, and then nothing is updated.
                    update  = setupDialog.DialogResult.GetValueOrDefault();
                }
            });

            if ( update )
            {
                // The new name is set on the row's object so that updatePaymentMethod sends it.
                method.MethodName = newName;
                var result = _easyIntegrator.Customer.updatePaymentMethod( method, false );
                if ( !result )
                {
                    Messaging.MessageBus.Send( new ShowAlertMessage() { Message = "Could not update customer name." } );
                }
                
            }
        }

        /// <summary>
        /// Removing the handler detaches this view model from the shared SavedPaymentsModel, so
        /// later default changes no longer call setAsDefault through this instance.
        /// </summary>
        public override void Dispose()
        {
          PaymentsModel.PropertyChanged -= OnPaymentsModelChanged;
        }
    }
}
