/*
 * Runs a dialog for editing an expiration date. The constructor resolves the customer-info context
 * view and the editor control from the container, labels the two buttons, and wires them to Save
 * and Cancel. ExpirationDate and PaymentName are bindable strings that raise change notifications
 * only when their text actually changes. Save checks the entered date with
 * StaticMethods.ValidateExpDate: on failure it posts an alert over the message bus, and on success
 * it sets DialogResult to true and closes. Cancel sets DialogResult to false and closes.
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
    public class UpdateExpirationDateDialogViewModel : BritetecDialogViewModel, IUpdateExpirationDateDialogViewModel
    {
        /// <summary>
        /// Dispatcher.CurrentDispatcher belongs to whichever thread runs this constructor, so the
        /// view model must be built on the UI thread that hosts the dialog.
        /// </summary>
        public UpdateExpirationDateDialogViewModel(IEasyIntegrator easyIntegrator) : base(Dispatcher.CurrentDispatcher, easyIntegrator)
        {
            Title              = "Edit Expiration Date";
            Icon               = @"Images\Credit_Card_Icon_Gray.jpg";
            ContextControl     = Kernel.Container.GetInstance<ICustomerInfoView>();
            ContentControl     = Kernel.Container.GetInstance<IUpdateExpirationDateControl>();
            ProgressButtonLabel   = "SAVE";
            // The second argument is keepTargetAlive: false holds Save through a weak reference.
            ProgressButtonCommand = new RelayCommand(Save, false);
            RegressButtonLabel    = "CANCEL";
            RegressButtonCommand  = new RelayCommand(Cancel, false);
            // TryActivateWindow is handed to Dispatch with Loaded priority instead of being called
            // here, so it does not run inside the constructor.
            Dispatch(TryActivateWindow, DispatcherPriority.Loaded);
        }
        
        public string ExpirationDate
        {
            get => _expirationDate;
            set
            {
                // Ordinal equality means no notification for a repeated identical value, including
                // null replaced by null, while "12/25" and "12/26" differ and notify.
                if (string.Equals(_expirationDate, value, StringComparison.Ordinal)) return;
                _expirationDate = value;
                RaisePropertyChanged(nameof(ExpirationDate));
            }
        }
        private string _expirationDate;
        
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
            // When validation fails, DialogResult is left untouched and the screen stays open so
            // the user can correct the value.
            if (!StaticMethods.ValidateExpDate(ExpirationDate))
            {
                MessageBus.Send(new ShowAlertMessage {Message = "Invalid Expiration Date"});
            }
            else
            {
                DialogResult = true;
                TryCloseScreen();
            }
        }

        private void Cancel()
        {
            DialogResult = false;
            TryCloseScreen();
        }
    }
}
