/*
 * Keeps the Level 2 fields of a card sale as bindable text, with the flags that show them or mark
 * the tax invalid. The constructor copies the tax, order number and customer code from the
 * transaction when they exist.
 */
using ZalraVex.Interface;

namespace RentaLia.Interfaces.Models
{
    /// <summary>Level 2 data of a card sale: tax amount, order number and customer code.</summary>
    public class Level2TaxModel : ModelBase
    {
        private string _taxAmount, _orderNumber, _customerCode, _taxLabel = "Tax:";
        /// <summary>
        /// Level 2 starts hidden and the tax valid, while the customer code and order number flags
        /// start true.
        /// </summary>
        private bool _showLevel2, _showLevel2Advanced, _taxInvalid, _showCustomerCode = true, _showOrderNumber = true;

        public Level2TaxModel(IEasyIntegrator easyIntegrator)
        {
            // Without an integrator or TransFields all three values stay null; the tax label still
            // starts as "Tax:".
            if (easyIntegrator?.TransFields == null) return;
            TaxAmount = easyIntegrator.TransFields.Level2Tax.FormatAsAmount();
            // Order number and customer code are copied as they are; only the tax goes through
            // FormatAsAmount.
            OrderNumber = easyIntegrator.TransFields.Level2OrderNumber;
            CustomerCode = easyIntegrator.TransFields.Level2CustomerCode;
        }

        public string TaxAmount { get => _taxAmount; set => Set(ref _taxAmount, value); }
        public string OrderNumber { get => _orderNumber; set => Set(ref _orderNumber, value); }
        public string CustomerCode { get => _customerCode; set => Set(ref _customerCode, value); }
        public string TaxLabel { get => _taxLabel; set => Set(ref _taxLabel, value); }
        public bool ShowLevel2 { get => _showLevel2; set => Set(ref _showLevel2, value); }
        public bool ShowLevel2Advanced { get => _showLevel2Advanced; set => Set(ref _showLevel2Advanced, value); }
        public bool TaxInvalid { get => _taxInvalid; set => Set(ref _taxInvalid, value); }
        public bool ShowCustomerCode { get => _showCustomerCode; set => Set(ref _showCustomerCode, value); }
        public bool ShowOrderNumber { get => _showOrderNumber; set => Set(ref _showOrderNumber, value); }
    }
}
