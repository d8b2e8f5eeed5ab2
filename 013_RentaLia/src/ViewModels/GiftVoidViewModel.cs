/*
 * Gift-card void screen that adds nothing of its own: it passes the card-entry, tax, results,
 * amount, signature and transaction models straight to GiftCardScreenViewModel.
 */
namespace RentaLia.ViewModels
{
	using ZalraVex.Interface;
	using RentaLia.Interfaces;
	using RentaLia.Interfaces.Models;
	using RentaLia.ViewModels.Abstract;

    public class GiftVoidViewModel : GiftCardScreenViewModel, IGiftVoidViewModel
	{
		/// <summary>
		/// The constructor body is empty, so all void behaviour comes from the base class and the
		/// models it receives.
		/// </summary>
		public GiftVoidViewModel(IEasyIntegrator easyIntegrator, 
			GiftCardEntryModel cardEntryModel, 
			Level2TaxModel taxModel, 
			ResultsModel resultsModel, 
			AmountModel amountModel, 
			SignatureModel signatureModel, 
			TransactionModel transactionModel)
			: base(easyIntegrator,
				cardEntryModel, 
				taxModel, 
				resultsModel,
				amountModel,
				signatureModel,
				transactionModel)
		{
		}
	}
}
