/*
 * Gift-card redeem screen view model. It forwards all injected models to GiftCardScreenViewModel
 * unchanged, so the card entry, amount and processing flow is entirely the base class's.
 */
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;

namespace RentaLia.ViewModels
{
    public class GiftRedeemViewModel : GiftCardScreenViewModel, IGiftRedeemViewModel
    {
        public GiftRedeemViewModel(IEasyIntegrator easyIntegrator, GiftCardEntryModel cardEntryModel, 
            Level2TaxModel taxModel, ResultsModel resultsModel, 
            AmountModel amountModel, SignatureModel signatureModel, TransactionModel transactionModel)
            : base(easyIntegrator, cardEntryModel, taxModel, resultsModel, amountModel, signatureModel, transactionModel)
        {
        }
    }
}
