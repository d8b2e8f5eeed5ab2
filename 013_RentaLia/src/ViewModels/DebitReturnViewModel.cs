/*
 * Card screen for debit returns that shows the amount in red and moves to the results step
 * whatever the processing outcome.
 */
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using System.Windows.Media;
using ZalraVex.Interface;

namespace RentaLia.ViewModels
{
    public class DebitReturnViewModel : CardScreenViewModel, IDebitReturnViewModel
    {
        public DebitReturnViewModel( IEasyIntegrator easyIntegrator, CardEntryModel cardEntryModel, Level2TaxModel taxModel, ResultsModel resultsModel, AmountModel amountModel, SignatureModel signatureModel, TransactionModel transactionModel )
            : base( easyIntegrator, cardEntryModel, taxModel, resultsModel, amountModel, signatureModel, transactionModel )
        {
            AmountModel.AmountTextColor = Brushes.Red;
        }

        /// <summary>
        /// success is not checked, so approved and failed returns both go to Step.Results.
        /// </summary>
        protected override void ProcessingComplete( bool success )
        {
            ChangeStep( Step.Results, true );
        }
    }
}
