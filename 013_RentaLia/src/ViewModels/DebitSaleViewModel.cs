/*
 * Card screen for debit sales that keeps the base screen's flow, except that processing always
 * ends on the results step.
 */
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using ZalraVex.Interface;

namespace RentaLia.ViewModels
{
    public class DebitSaleViewModel : CardScreenViewModel, IDebitSaleViewModel
    {
        public DebitSaleViewModel( IEasyIntegrator easyIntegrator, CardEntryModel cardEntryModel, Level2TaxModel taxModel, ResultsModel resultModel, AmountModel amountModel, SignatureModel signatureModel, TransactionModel transactionModel ) : base( easyIntegrator, cardEntryModel, taxModel, resultModel, amountModel, signatureModel, transactionModel )
        {
        }

        /// <summary>
        /// Both outcomes go to Step.Results; success is ignored here.
        /// </summary>
        protected override void ProcessingComplete( bool success )
        {
            ChangeStep( Step.Results, true );
        }
    }
}
