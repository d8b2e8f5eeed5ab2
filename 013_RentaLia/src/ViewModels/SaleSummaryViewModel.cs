/*
 * Holds the amount, tax and tip models so a sale summary view can bind to them. The view model is
 * tied to the dispatcher of the thread that creates it. The constructor assigns each model through
 * its private setter, which raises the matching property-changed notification. Nothing here
 * changes the models afterwards, so any update comes from whoever shares those model instances.
 */
using System.Windows;
using System.Windows.Threading;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using RentaLia.Views;

namespace RentaLia.ViewModels
{
    public class SaleSummaryViewModel : ViewModelBase, ISaleSummaryViewModel
    {
        private AmountModel _amountModel;
        private Level2TaxModel _taxModel;
        private TipModel _tipModel;

        /// <summary>
        /// Each property uses the same guarded setter: assigning the instance it already holds
        /// raises no notification.
        /// </summary>
        public AmountModel AmountModel
        {
            get { return _amountModel; }
            private set
            {
                if (Equals(_amountModel, value))
                {
                    return;
                }

                _amountModel = value;
                RaisePropertyChanged(() => AmountModel);
            }
        }

        public Level2TaxModel TaxModel
        {
            get { return _taxModel; }
            private set
            {
                if (Equals(_taxModel, value))
                {
                    return;
                }

                _taxModel = value;
                RaisePropertyChanged(() => TaxModel);
            }
        }

        public TipModel TipModel
        {
            get { return _tipModel; }
            private set
            {
                if (Equals(_tipModel, value))
                {
                    return;
                }

                _tipModel = value;
                RaisePropertyChanged(() => TipModel);
            }
        }
        
        public SaleSummaryViewModel(AmountModel amountModel, Level2TaxModel taxModel, TipModel tipModel) : base(Dispatcher.CurrentDispatcher)
        {
            AmountModel = amountModel;
            TaxModel = taxModel;
            TipModel = tipModel;
        }
    }
}
