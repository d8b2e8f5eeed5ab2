/*
 * Redeems a gift card for up to its balance. Process first fetches the balance and redeems only if
 * that covers the requested total. If the balance is short but positive, it switches to a
 * partial-amount step prefilled with the balance; the next Process call redeems whatever amount
 * the user then entered. The _insufficientFunds flag carries this state between calls and stops
 * ProcessingComplete from finishing the transaction after the prompt or a zero balance. The redeem
 * itself runs through base.Process with the transaction type set to GiftRedeem for the call and
 * restored afterwards.
 */
using System.Threading;
using ZalraVex.Interface;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels
{
    public class GiftRedeemMaxViewModel : GiftCardScreenViewModel, IGiftRedeemMaxViewModel
    {
        /// <summary>
        /// True after a partial-amount prompt or a zero balance; it routes the next Process call
        /// and suppresses ProcessingComplete.
        /// </summary>
        private bool _insufficientFunds = false;

        public GiftRedeemMaxViewModel(IEasyIntegrator easyIntegrator, GiftCardEntryModel cardEntryModel, 
            Level2TaxModel taxModel, ResultsModel resultsModel, 
            AmountModel amountModel, SignatureModel signatureModel, TransactionModel transactionModel)
            : base(easyIntegrator, cardEntryModel, taxModel, resultsModel, amountModel, signatureModel, transactionModel)
        {
        }

        protected override bool Process()
        {
            bool result = false;
            var originalTransType = EasyIntegrator.TransFields.TransType;
            var originalAmount = EasyIntegrator.TransFields.AmountTotal;
            // The original type and amount are saved before the balance lookup, so they can be
            // restored around the redeem.
            var balance = EasyIntegrator.GetGiftBalance();

            // A failed balance lookup shows the device message for 2 seconds, clears the results
            // and sends the user back to card input.
            if (!EasyIntegrator.ResultsFields.ResultStatus)
            {
                MessageBus.Send(new UpdateProgressLabel { Text = EasyIntegrator.ResultsFields.ResultMessage });
                Thread.Sleep(2000);
                EasyIntegrator.ResultsFields.Clear();
                ChangeStep(Step.CardInput, true);
                return false;
            }
            EasyIntegrator.ResultsFields.Clear();
            EasyIntegrator.ResultsFields.TransactionType = EasyIntegrator.TransFields.TransType;

            // Example: total 50.00 and balance 20.00 prompts for a partial amount with 20.00
            // prefilled and editable. AmountTotal is left unchanged and the method returns false.
            if (!_insufficientFunds && balance < originalAmount && balance > decimal.Zero)
            {
                MessageBus.Send(new UpdateProgressLabel { Text = string.Format("${0} available on card. Please enter amount to process.", balance) });
                AmountModel.AmountLabel = "PARTIAL AMOUNT";
                AmountModel.Amount = StaticMethods.FormatAsAmount(balance);
                AmountModel.CanEditAmount = true;
                AmountModel.ShowSubAmount = true;
                AmountModel.SubAmount = StaticMethods.FormatAsAmount(balance);
                TaxModel.TaxAmount = StaticMethods.FormatAsAmount(EasyIntegrator.TransFields.AmountTotal);
                _insufficientFunds = true;
                // Get the amount        
                ChangeStep(Step.PartialAmount, true);
            }
            else if (balance <= decimal.Zero)
            {
                MessageBus.Send(new UpdateProgressLabel { Text = "$0.00 balance on card." });
                Thread.Sleep(2000);
                _insufficientFunds = true;
                EasyIntegrator.ResultsFields.ResultMessage = "$0.00 balance";
                ChangeStep(Step.Results, true);
                result = true; // to capture the balance on the card
            }
            else
                {
                // Second pass after a prompt: the entered amount replaces AmountTotal, and the old
                // total is kept in originalAmount.
                if (_insufficientFunds)
                {
                    EasyIntegrator.TransFields.originalAmount = EasyIntegrator.TransFields.AmountTotal;
                    EasyIntegrator.TransFields.AmountTotal = StaticMethods.ParseDecimal(this.AmountModel.Amount);
                    _insufficientFunds = false;
                }
                else
                {
                    // A balance that covers the total redeems the original amount unchanged.
                    EasyIntegrator.TransFields.AmountTotal = originalAmount;
                }
                // The redeem runs as a plain GiftRedeem, and the caller's transaction type is
                // restored once base.Process returns.
                EasyIntegrator.TransFields.TransType =  "GiftRedeem";
                Thread.Sleep(1500);
                result = base.Process();
                EasyIntegrator.TransFields.TransType = originalTransType;
            }
            return result;
        }

        protected override void ProcessingComplete(bool success)
        {
            // Skipped while the flag is set, so a partial prompt or a zero balance does not let
            // the base close the screen or record an outcome.
            if (!_insufficientFunds)
            {
                // This is essentially a simple gift redeem transaction so we can let it's 
                // complete method take care of closing the screen and noting the outcome
                base.ProcessingComplete(success);
                _insufficientFunds = false;
            }
        }
    }
}
