/*
 * Backs a dialog in which the user picks debit or credit. Either choice stores the matching sale
 * type in TransactionType and closes the screen, so the caller reads TransactionType once the
 * dialog is gone. A Shutdown message instead sends CancelTransaction and closes the screen without
 * changing TransactionType.
 */
using System.Diagnostics;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using GalaSoft.MvvmLight.Command;
using Messaging;
using Messaging.Messages;
using RentaLia.ViewModels.Abstract;

namespace RentaLia.ViewModels
{
    public class DebitCreditSelectionViewModel : BritetecDialogViewModel, IDebitCreditSelectionViewModel
    {
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private TransactionType transactionType;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.Windows.Input.ICommand selectDebitCommand;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private System.Windows.Input.ICommand selectCreditCommand;

        public DebitCreditSelectionViewModel( IEasyIntegrator easyIntegrator )
            : base(System.Windows.Threading.Dispatcher.CurrentDispatcher, easyIntegrator)
        {
            Title = "Selection";
            
            ContentControl = new CreditDebitSelectionControl();
            Icon = SelectionIconPath;

            SelectDebitCommand = new RelayCommand( DebitSelected );
            SelectCreditCommand = new RelayCommand( CreditSelected );
            // Registered for this instance; on shutdown the cancel message is sent first and the
            // screen is closed after it, leaving TransactionType at whatever it already held.
            Messaging.MessageBus.Receive<Shutdown>( this, _ =>
            {
                Messaging.MessageBus.Send( new CancelTransaction() );
                TryCloseScreen();
            } );
        }

        public TransactionType TransactionType
        {
            get => transactionType;
            set
            {
                // Comparing the enum values avoids raising a change when the same type is set
                // twice.
                if ( transactionType == value ) return;
                transactionType = value;
                RaisePropertyChanged( () => TransactionType );
            }
        }

        public System.Windows.Input.ICommand SelectDebitCommand
        {
            get => selectDebitCommand;
            set
            {
                if ( Equals( selectDebitCommand, value ) ) return;
                selectDebitCommand = value;
                RaisePropertyChanged( () => SelectDebitCommand );
            }
        }

        public System.Windows.Input.ICommand SelectCreditCommand
        {
            get => selectCreditCommand;
            set
            {
                if ( Equals( selectCreditCommand, value ) ) return;
                selectCreditCommand = value;
                RaisePropertyChanged( () => SelectCreditCommand );
            }
        }

        /// <summary>
        /// The type is set before closing, so the value is already in place when the caller reads
        /// it after the dialog closes.
        /// </summary>
        public void CreditSelected()
        {
            TransactionType = TransactionType.CreditSale;
            TryCloseScreen();
        }

        public void DebitSelected()
        {
            TransactionType = TransactionType.DebitSale;
            TryCloseScreen();
        }
    }
}
