/*
 * Runs a dialog for editing a customer name, built the same way as the expiration-date dialog: the
 * constructor resolves the context and editor controls from the container and wires SAVE and
 * CANCEL to Save and Cancel. UpdatedName holds the edited text and PaymentName a second bindable
 * string. Both raise change notifications only on an ordinal change. Save rejects a blank name
 * with an alert and keeps the dialog open. Otherwise it sets DialogResult to true and closes.
 */
using System;

using System.Windows.Threading;

using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.ViewModels.Abstract;
using GalaSoft.MvvmLight.CommandWpf;
using IOC;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels
{
    public class UpdatePaymentNameDialogViewModel : BritetecDialogViewModel, IUpdatePaymentNameDialogViewModel
    {
        /// <summary>
        /// The base constructor captures the constructing thread's dispatcher, so this must be
        /// created on the UI thread.
        /// </summary>
        public UpdatePaymentNameDialogViewModel(IEasyIntegrator easyIntegrator) : base(Dispatcher.CurrentDispatcher, easyIntegrator)
        {
            Title              = "Edit Customer Name";
            Icon               = @"Images\Credit_Card_Icon_Gray.jpg";
            ContextControl     = Kernel.Container.GetInstance<ICustomerInfoView>();
            ContentControl     = Kernel.Container.GetInstance<IUpdatePaymentNameControl>();
            ProgressButtonLabel   = "SAVE";
            ProgressButtonCommand = new RelayCommand(Save, false);
            RegressButtonLabel    = "CANCEL";
            RegressButtonCommand  = new RelayCommand(Cancel, false);
            Dispatch(TryActivateWindow, DispatcherPriority.Loaded);
        }
        
        public string UpdatedName
        {
            get => _updatedName;
            set
            {
                if (string.Equals(_updatedName, value, StringComparison.Ordinal)) return;
                _updatedName = value;
                RaisePropertyChanged(nameof(UpdatedName));
            }
        }
        private string _updatedName;
        
        public string PaymentName
        {
            get => _paymentName;
            set
            {
                if (string.Equals(_paymentName, value, StringComparison.Ordinal)) return;
                _paymentName = value;
                RaisePropertyChanged(nameof(PaymentName));
            }
        }
        private string _paymentName;

        private void Save()
        {
            // Null, "" and whitespace-only input such as "   " are rejected. A value with
            // surrounding spaces, such as " A B ", passes unchanged because nothing here trims it.
            if (string.IsNullOrWhiteSpace(UpdatedName))
            {
                MessageBus.Send(new ShowAlertMessage {Message = "Invalid Customer Name"});
            }
            else
            {
                DialogResult = true;
                TryCloseScreen();
            }
        }

        /// <summary>
        /// Cancel skips validation, so a blank UpdatedName never blocks closing. DialogResult false
        /// records that the edit was dropped.
        /// </summary>
        private void Cancel()
        {
            DialogResult = false;
            TryCloseScreen();
        }
    }
}
