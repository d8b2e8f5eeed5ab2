/*
 * Groups the small bindable models the screens share: payment kind, signature image, transaction
 * outcome, the chosen saved method, the customer header and the tip. Each constructor takes the
 * integrator, but only CustomerInfoModel and TipModel read it. The others start empty and are
 * filled through their setters, which notify only on change.
 */
using System.Windows.Media.Imaging;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;

namespace RentaLia.Interfaces.Models
{
    /// <summary>Kind of payment method a customer screen works with.</summary>
    public enum PaymentType
    {
        Credit,
        ACH,
    }

    /// <summary>The captured signature shown on a signature panel.</summary>
    public class SignatureModel : ModelBase
    {
        private BitmapImage _signatureImage;

        public SignatureModel(IEasyIntegrator easyIntegrator)
        {
        }

        public BitmapImage SignatureImage { get => _signatureImage; set => Set(ref _signatureImage, value); }
    }

    /// <summary>Outcome and payment kind of the transaction a screen runs.</summary>
    public class TransactionModel : ModelBase
    {
        private bool _transactionSuccessful;
        /// <summary>
        /// Nullable, so no payment kind is chosen until one is assigned.
        /// </summary>
        private PaymentType? _paymentType;

        public TransactionModel(IEasyIntegrator easyIntegrator)
        {
        }

        public bool TransactionSuccessful { get => _transactionSuccessful; set => Set(ref _transactionSuccessful, value); }
        public PaymentType? PaymentType { get => _paymentType; set => Set(ref _paymentType, value); }
    }

    /// <summary>The choice made on the customer-transaction screen.</summary>
    public class CustomerTransactionModel : ModelBase
    {
        private PaymentMethod _selectedPaymentMethod;
        private bool _isOneTimeTransaction;

        public CustomerTransactionModel(IEasyIntegrator easyIntegrator)
        {
        }

        /// <summary>Saved method to charge; null when the screen was cancelled.</summary>
        public PaymentMethod SelectedPaymentMethod { get => _selectedPaymentMethod; set => Set(ref _selectedPaymentMethod, value); }
        public bool IsOneTimeTransaction { get => _isOneTimeTransaction; set => Set(ref _isOneTimeTransaction, value); }
    }

    /// <summary>The customer header: reference and name of the customer being served.</summary>
    public class CustomerInfoModel : ModelBase
    {
        private string _customerRef, _customerName, _company;

        public CustomerInfoModel(IEasyIntegrator easyIntegrator)
        {
            var customer = easyIntegrator?.Customer;
            // With no customer, every field stays null.
            if (customer == null) return;
            CustomerRef = customer.CustomerRef;
            var billing = customer.CustomerObject?.BillingAddress;
            // CustomerRef is already set at this point, so a customer without a billing address
            // still shows its reference.
            if (billing == null) return;
            // Trim drops the space an absent part leaves: a first name alone gives just that name,
            // and neither part gives an empty string.
            CustomerName = $"{billing.FirstName} {billing.LastName}".Trim();
            Company = billing.Company;
        }

        public string CustomerRef { get => _customerRef; set => Set(ref _customerRef, value); }
        public string CustomerName { get => _customerName; set => Set(ref _customerName, value); }
        public string Company { get => _company; set => Set(ref _company, value); }
    }

    /// <summary>The tip of a sale.</summary>
    public class TipModel : ModelBase
    {
        private string _tipAmount;
        private bool _showTip;

        public TipModel(IEasyIntegrator easyIntegrator)
        {
            // Without TransFields, TipAmount stays null; ShowTip starts false either way.
            if (easyIntegrator?.TransFields != null) TipAmount = easyIntegrator.TransFields.AmountTip.FormatAsAmount();
        }

        public string TipAmount { get => _tipAmount; set => Set(ref _tipAmount, value); }
        public bool ShowTip { get => _showTip; set => Set(ref _showTip, value); }
    }
}
