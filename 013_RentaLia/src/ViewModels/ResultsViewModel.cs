/*
 * Holds the results, amount and transaction models for a results view to bind to. Nothing is
 * computed here; each model sits behind a property that raises PropertyChanged when it is
 * replaced.
 */
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;

namespace RentaLia.ViewModels
{
	using System.Windows.Threading;

	public class ResultsViewModel : ViewModelBase, IResultsViewModel
    {
        /// <summary>
        /// The models come from the constructor rather than being created here, so their contents
        /// are whatever the caller has already filled in.
        /// </summary>
        public ResultsViewModel(ResultsModel resultsModel, AmountModel amountModel, TransactionModel transactionModel) : base(Dispatcher.CurrentDispatcher)
        {
            ResultsModel = resultsModel;
            AmountModel = amountModel;
            TransactionModel = transactionModel;
        }

                
        private ResultsModel _ResultsModel;

        public ResultsModel ResultsModel
        {
            get => this._ResultsModel;
            set
            {
                // Equals suppresses the notification when the same model, or an equal one, is
                // assigned again, including null over null.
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

        private TransactionModel _TransactionModel;

        public TransactionModel TransactionModel
        {
            get => this._TransactionModel;
            set
            {
                // The transaction model follows the same equality check as the other two
                // properties.
                if (Equals(this._TransactionModel, value)) return;
                this._TransactionModel = value;
                this.OnPropertyChanged(nameof(TransactionModel));
            }
        }
    }
}
