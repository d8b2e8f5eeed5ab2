using System;
using System.Collections.ObjectModel;
using System.Linq;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;

namespace RentaLia.Interfaces.Models
{
    /// <summary>
    /// The customer's saved payment methods, split into cards and bank accounts, and the one
    /// marked as default.
    /// </summary>
    public class SavedPaymentsModel : ModelBase
    {
        private PaymentMethod _defaultPaymentMethod;

        public SavedPaymentsModel(IEasyIntegrator easyIntegrator)
        {
        }

        public ObservableCollection<PaymentMethod> CreditPaymentMethods { get; } = new ObservableCollection<PaymentMethod>();
        public ObservableCollection<PaymentMethod> AchPaymentMethods { get; } = new ObservableCollection<PaymentMethod>();

        public PaymentMethod DefaultPaymentMethod { get => _defaultPaymentMethod; set => Set(ref _defaultPaymentMethod, value); }

        /// <summary>
        /// Reloads both lists from the integrator's customer, in the vault's order (SecondarySort);
        /// the first method, which the vault keeps as the default, becomes DefaultPaymentMethod.
        /// </summary>
        public void Initialize(IEasyIntegrator easyIntegrator)
        {
            CreditPaymentMethods.Clear();
            AchPaymentMethods.Clear();
            var customer = easyIntegrator.Customer;
            var methods = customer?.CustomerObject?.PaymentMethods ?? new PaymentMethod[0];
            foreach (var method in methods.OrderBy(m => m.SecondarySort))
            {
                if (string.Equals(method.MethodType, customer.METHODTYPE_ACH, StringComparison.OrdinalIgnoreCase))
                    AchPaymentMethods.Add(method);
                else
                    CreditPaymentMethods.Add(method);
            }
            DefaultPaymentMethod = methods.OrderBy(m => m.SecondarySort).FirstOrDefault();
        }
    }
}
