/*
 * Results screen shown after a transaction. On construction it copies the processed amount and
 * result status from the integrator's result fields into the shared amount and transaction models,
 * wires Close to TryCloseScreen, and resolves the results view as its input control. These values
 * are read once, so later changes to the result fields are not reflected here.
 */
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using GalaSoft.MvvmLight.CommandWpf;
using IOC;

namespace RentaLia.ViewModels
{
	using System.Windows.Threading;

	public class ResultsWindowViewModel : BritetecScreenViewModel, IResultsWindowViewModel
    {
        public ResultsWindowViewModel(IEasyIntegrator easyIntegrator, TransactionModel transactionModel, ResultsModel resultsModel, AmountModel amountModel)
            : base(easyIntegrator, transactionModel, Dispatcher.CurrentDispatcher)
        {
            ResultsModel = resultsModel;
            AmountModel = amountModel;

            var results = EasyIntegrator.ResultsFields;

            // The processed amount is stored as display text through FormatAsAmount, so the view
            // binds to a formatted string rather than a number.
            AmountModel.Amount = results.AmountProcessed.FormatAsAmount();
            // TransactionModel comes from the base class, so the success flag is written into the
            // same model passed to the base constructor.
            TransactionModel.TransactionSuccessful = results.ResultStatus;
            CloseCommand = new RelayCommand(TryCloseScreen);
            // The view is resolved from the container, so its lifetime follows the container's
            // registration for IResultsView.
            InputControl = Kernel.Container.GetInstance<IResultsView>();            
        }

        
        private ResultsModel _ResultsModel;

        public ResultsModel ResultsModel
        {
            get => this._ResultsModel;
            set
            {
                if (Equals(this._ResultsModel, value)) return;
                this._ResultsModel = value;
                this.OnPropertyChanged(nameof(ResultsModel));
            }
        }

        private AmountModel _AmountModel;

        public AmountModel AmountModel
        {
            get => this._AmountModel;
            set
            {
                if (Equals(this._AmountModel, value)) return;
                this._AmountModel = value;
                this.OnPropertyChanged(nameof(AmountModel));
            }
        }
    }
}
