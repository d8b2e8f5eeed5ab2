/*
 * Builds the ACH return screen on the shared ACH base view model. It passes all models and
 * services plus the dispatcher of the thread that constructs it. It then shows the amount in red
 * to mark a return.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ZalraVex.Interface;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using RentaLia.Interfaces;

namespace RentaLia.ViewModels {
	public class AchReturnViewModel : AchScreenViewModel, IAchReturnViewModel {

		public AchReturnViewModel(IEasyIntegrator easyIntegrator, AmountModel amountModel, ResultsModel resultsModel, Level2TaxModel taxModel, AchEntryModel achModel, TransactionModel transactionModel, IGeoDataService geodataService, IAchService achService) : 
			base(easyIntegrator, Dispatcher.CurrentDispatcher, amountModel, resultsModel, taxModel, achModel, transactionModel, geodataService, achService) {

			AmountModel.AmountTextColor = Brushes.Red;
		}
	}
}
