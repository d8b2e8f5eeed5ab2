/*
 * Runs one card transaction through the injected integrator: it checks the inputs, copies them
 * into the integrator's shared TransFields, and then has the integrator build the request and
 * complete the transaction. Input problems either end the call early with an error dialog sent
 * over the message bus, or throw, and the outer catch then shows the error and rethrows it. The
 * finally block runs on every exit path, early returns included, and clears the sensitive fields
 * the integrator holds.
 */
using Messaging;
using Messaging.Messages;
using System;

namespace eiserver
{
    public class BritetecController
    {
        private readonly ZalraVex.Interface.IEasyIntegrator _easyIntegrator;

        public BritetecController(ZalraVex.Interface.IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        /// <summary>
        /// isProcessing is passed by reference on to GetSignatureAfterTransaction. The transaction
        /// type is read from, and may be changed in, TransFields rather than passed in.
        /// </summary>
        public void ProcessIt(decimal amount, decimal amountFee, string account, string approvalNumber, bool isVoice, string expDate, string address, string zipCode, string cvv, string customerCode, string orderNumber, string tax, ref bool isProcessing)        // Requests one credit transaction
        {
            try
            {                
                if (string.IsNullOrWhiteSpace(account))
                {
                    // A blank account clears every transaction field and returns with no message.
                    _easyIntegrator.TransFields.Clear();
                    return;
                }

                if (_easyIntegrator.TransFields.TransType.Equals("Void") && string.IsNullOrWhiteSpace(approvalNumber))
                {
                    MessageBus.Send(new ShowExceptionMessage() { Message = "Generic void requires appproval number." });
                    return;
                }

                // A voice sale without an approval number becomes CreditForce and is then stopped
                // by the next check, so such a sale always ends with the force error.
                if (isVoice && _easyIntegrator.TransFields.TransType.Equals("CreditSale"))
                {
                    if (string.IsNullOrWhiteSpace(approvalNumber))
                        _easyIntegrator.TransFields.TransType = "CreditForce";
                }
                if (string.IsNullOrWhiteSpace(approvalNumber) && _easyIntegrator.TransFields.TransType == "CreditForce")
                {
                    MessageBus.Send(new ShowExceptionMessage() { Message = "Approval code required for force transactions." });
                    return;
                }

                // Expiration is checked only for entries that were not encrypted swipes; a bad
                // date is shown here and the call returns without rethrowing.
                if (!_easyIntegrator.TransFields.wasSwipeEncrypted)
                {
                    try
                    {
                        BRITETECUtils.validateExpDate(expDate);
                    }
                    catch (Exception ex)
                    {
                        MessageBus.Send(new ShowException() { Exception = ex });
                        return;
                    }
                }

                if (!_easyIntegrator.TransFields.wasSwipeEncrypted)
                {
                    // Swipe data, when present, takes the place of the typed account, and the
                    // typed expiration date is stored only for manual entry.
                    string swipe = _easyIntegrator.Swipe.ToUpper();
                    if (!string.IsNullOrWhiteSpace(swipe))
                        _easyIntegrator.TransFields.AccountData = swipe;
                    else
                    {
                        _easyIntegrator.TransFields.AccountData = account;
                        _easyIntegrator.TransFields.AccountExpirationDate = expDate;
                    }
                }
                
                _easyIntegrator.TransFields.AmountTotal = amount;
                _easyIntegrator.TransFields.AmountFee = amountFee;
                _easyIntegrator.TransFields.ApprovalNumber = approvalNumber;
                _easyIntegrator.TransFields.BillingStreetAddress = address;
                // A null zip code, customer code or order number throws here, and the outer catch
                // then shows and rethrows it.
                _easyIntegrator.TransFields.BillingZip = zipCode.ToUpper();
                _easyIntegrator.TransFields.CVVNumber = cvv;
                _easyIntegrator.TransFields.Level2CustomerCode = customerCode.ToUpper();
                _easyIntegrator.TransFields.Level2OrderNumber = orderNumber.ToUpper();
                _easyIntegrator.TransFields.Level2Tax = ZalraVex.Interface.StaticMethods.ParseAmount(tax);
                // The amount is checked only after the fields are filled, so a zero or negative
                // amount still reaches the finally block that clears them.
                if (amount <= 0m)
                    throw new Exception("Invalid amount.");
                _easyIntegrator.PrepareCcRequest(_easyIntegrator.TransFields.TransType);
                _easyIntegrator.GetXmlRequest(_easyIntegrator.TransFields.TransType);
                // Clearing the swipe keeps it from being reused by the next call.
                _easyIntegrator.Swipe = "";

                try
                {
                    // Failures at this stage are only logged, never shown or rethrown.
                    if (_easyIntegrator.GetSignatureAfterTransaction(ref isProcessing))
                    {
                    }
                    else
                    {
                        _easyIntegrator.Log.log("backgrounWorkerPost", Messaging.Verbosity.Always);
                    }
                }
                catch (Exception ex)
                {
                    _easyIntegrator.Log.log(string.Format("Exception in BritetecController.ProcessIt : {0}", ex.Message), Verbosity.Always);
                }

            }
            catch (Exception ex)
            {
                MessageBus.Send(new ShowException { Exception = ex });
                throw;
            }
            finally
            {
                // In test mode, a test debit that ran as CreditSale is labeled DebitSale again in
                // both the transaction and the results, and its flag is reset.
                if (_easyIntegrator.TransFields.wasTestDebit && "CreditSale".Equals(_easyIntegrator.TransFields.TransType) && _easyIntegrator.CommunicationFields.InTestMode && _easyIntegrator.ConfigFields.isMivoNoNet())
                {
                    _easyIntegrator.TransFields.TransType = "DebitSale";
                    _easyIntegrator.ResultsFields.TransactionType = "DebitSale";
                    _easyIntegrator.TransFields.wasTestDebit = false;
                }
                _easyIntegrator.TransFields.clearSensitiveFields();
            }
        }
    }
}
