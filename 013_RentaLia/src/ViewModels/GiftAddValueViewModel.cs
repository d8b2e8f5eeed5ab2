/*
 * Gift-card add-value screen view model. It passes every injected model to GiftCardScreenViewModel
 * and adds no behaviour of its own, so card entry, amounts and processing all come from that base
 * class.
 */
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;

namespace RentaLia.ViewModels
{
	public class GiftAddValueViewModel : GiftCardScreenViewModel, IGiftAddValueViewModel
	{
        public GiftAddValueViewModel(IEasyIntegrator easyIntegrator, GiftCardEntryModel cardEntryModel, Level2TaxModel taxModel,
            ResultsModel resultsModel, AmountModel amountModel, SignatureModel signatureModel, TransactionModel transactionModel)
            : base(easyIntegrator, cardEntryModel, taxModel, resultsModel, amountModel, signatureModel, transactionModel)
        {
        }
    }
}
