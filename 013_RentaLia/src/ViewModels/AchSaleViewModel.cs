/*
 * Gives the ACH sale screen its view model by passing every model and service to the shared ACH
 * base, with the current thread's dispatcher, and adds no behavior of its own.
 */
using System.Windows.Threading;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using System.Windows;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;

namespace RentaLia.ViewModels {

	public class AchSaleViewModel : AchScreenViewModel, IAchSaleViewModel {

		public AchSaleViewModel(IEasyIntegrator easyIntegrator, AmountModel amountModel, ResultsModel resultsModel, Level2TaxModel taxModel, AchEntryModel achModel, TransactionModel transactionModel, IGeoDataService geodataService, IAchService achService) : 
			base(easyIntegrator, Dispatcher.CurrentDispatcher, amountModel, resultsModel, taxModel, achModel, transactionModel, geodataService, achService) { }
	}
}
