/*
 * Gift-card balance screen built on GiftCardScreenViewModel. Its only change is setting
 * AmountModel.ShowAmount to false after the base constructor has stored the models, which keeps
 * the amount field hidden while the rest of the flow comes from the base.
 */
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;

namespace RentaLia.ViewModels
{
    public class GiftBalanceViewModel : GiftCardScreenViewModel, IGiftBalanceViewModel
    {
        public GiftBalanceViewModel(IEasyIntegrator easyIntegrator, GiftCardEntryModel cardEntryModel, 
            Level2TaxModel taxModel, ResultsModel resultsModel, 
            AmountModel amountModel, SignatureModel signatureModel, TransactionModel transactionModel)
            : base(easyIntegrator, cardEntryModel, taxModel, resultsModel, amountModel, signatureModel, transactionModel)
        {
            AmountModel.ShowAmount = false;
        }
    }
}
