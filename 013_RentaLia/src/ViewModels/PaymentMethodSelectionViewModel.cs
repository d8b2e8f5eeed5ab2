/*
 * Exposes the saved payment methods to choose from, taking either the ACH list or the credit list
 * depending on the current transaction type. The selection itself lives in the shared
 * CustomerTransactionModel. PaymentMethods is recomputed on each read, so PropertyChanged is
 * raised for it whenever either underlying collection changes or the payments model is replaced.
 * Dispose detaches the collection handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using JetBrains.Annotations;

namespace RentaLia.ViewModels
{
    public class PaymentMethodSelectionViewModel : ViewModelBase, IPaymentMethodSelectionViewModel, IDisposable
    {
        private readonly IEasyIntegrator _easyIntegrator;

        private CustomerTransactionModel _CustomerTransactionModel;

        public CustomerTransactionModel CustomerTransactionModel
        {
            get => this._CustomerTransactionModel;
            private set
            {
                if (Equals(this._CustomerTransactionModel, value)) return;
                this._CustomerTransactionModel = value;
                this.OnPropertyChanged(nameof(CustomerTransactionModel));
            }
        }

        private SavedPaymentsModel _PaymentsModel;

        public SavedPaymentsModel PaymentsModel
        {
            get => this._PaymentsModel;
            private set
            {
                if (Equals(this._PaymentsModel, value)) return;
                this._PaymentsModel = value;
                // PaymentMethods is derived from this model, so its change is raised as well.
                this.OnPropertyChanged(nameof(PaymentMethods));
                this.OnPropertyChanged(nameof(PaymentsModel));
            }
        }

        public IEnumerable<PaymentMethod> PaymentMethods
        {
            get
            {
                // The list is chosen at each read from the transaction type at that moment; an ACH
                // type yields AchPaymentMethods, and any other type yields CreditPaymentMethods.
                var isAch = Trans.isACH(_easyIntegrator.TransFields.TransType);
                return isAch ? PaymentsModel.AchPaymentMethods : PaymentsModel.CreditPaymentMethods;
            }
        }

        public PaymentMethodSelectionViewModel(IEasyIntegrator easyIntegrator, CustomerTransactionModel customerTransactionModel, SavedPaymentsModel paymentsModel) : base(Dispatcher.CurrentDispatcher)
        {
            _easyIntegrator = easyIntegrator;
            CustomerTransactionModel = customerTransactionModel;
            PaymentsModel = paymentsModel;

            // Both collections are watched because the returned list can switch between them; the
            // subscriptions keep this object referenced from the collections until Dispose removes
            // them.
            PaymentsModel.CreditPaymentMethods.CollectionChanged += PaymentMethodsOnCollectionChanged;
            PaymentsModel.AchPaymentMethods.CollectionChanged += PaymentMethodsOnCollectionChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            PaymentsModel.CreditPaymentMethods.CollectionChanged -= PaymentMethodsOnCollectionChanged;
            PaymentsModel.AchPaymentMethods.CollectionChanged -= PaymentMethodsOnCollectionChanged;
        }

        /// <summary>
        /// Any add, remove or reset in either collection re-raises PaymentMethods, even when the
        /// list not currently shown changed.
        /// </summary>
        private void PaymentMethodsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            this.OnPropertyChanged(nameof(this.PaymentMethods));
        }

        /// <summary>
        /// Notifications raised through this class's OnPropertyChanged go to this event's
        /// subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
