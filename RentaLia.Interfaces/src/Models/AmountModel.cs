/*
 * Holds the amount line as bindable text, with its label, a second sub-amount line, visibility and
 * edit flags, and text colour. By default the label reads "Amount" in black, the amount is visible
 * and read-only, and the sub-amount is hidden.
 */
using System.Windows.Media;
using ZalraVex.Interface;

namespace RentaLia.Interfaces.Models
{
    /// <summary>The amount line of a screen, with an optional second line (sub-amount).</summary>
    public class AmountModel : ModelBase
    {
        private string _amount, _amountLabel = "Amount", _subAmount, _subAmountLabel;
        private bool _showAmount = true, _showSubAmount, _canEditAmount;
        private Brush _amountTextColor = Brushes.Black;

        public AmountModel(IEasyIntegrator easyIntegrator)
        {
            // Amount is filled only when TransFields is present, from AmountTotal through
            // FormatAsAmount; otherwise it stays null until it is set.
            if (easyIntegrator?.TransFields != null) Amount = easyIntegrator.TransFields.AmountTotal.FormatAsAmount();
        }

        public string Amount { get => _amount; set => Set(ref _amount, value); }
        public string AmountLabel { get => _amountLabel; set => Set(ref _amountLabel, value); }
        public string SubAmount { get => _subAmount; set => Set(ref _subAmount, value); }
        public string SubAmountLabel { get => _subAmountLabel; set => Set(ref _subAmountLabel, value); }
        public bool ShowAmount { get => _showAmount; set => Set(ref _showAmount, value); }
        public bool ShowSubAmount { get => _showSubAmount; set => Set(ref _showSubAmount, value); }
        public bool CanEditAmount { get => _canEditAmount; set => Set(ref _canEditAmount, value); }
        public Brush AmountTextColor { get => _amountTextColor; set => Set(ref _amountTextColor, value); }
    }
}
