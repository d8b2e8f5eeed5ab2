/*
 * Holds the results panel's text. The constructor sets nothing; Initialize fills the title,
 * approval number and message from the integrator's ResultsFields.
 */
using ZalraVex.Interface;

namespace RentaLia.Interfaces.Models
{
    /// <summary>What the results panel shows after a transaction.</summary>
    public class ResultsModel : ModelBase
    {
        private string _resultTitle, _approvalNumber, _resultMessage, _balance;

        public ResultsModel(IEasyIntegrator easyIntegrator)
        {
        }

        public string ResultTitle { get => _resultTitle; set => Set(ref _resultTitle, value); }
        public string ApprovalNumber { get => _approvalNumber; set => Set(ref _approvalNumber, value); }
        public string ResultMessage { get => _resultMessage; set => Set(ref _resultMessage, value); }
        public string Balance { get => _balance; set => Set(ref _balance, value); }

        /// <summary>Fills the panel from the integrator's result fields.</summary>
        public void Initialize(IEasyIntegrator easyIntegrator)
        {
            // easyIntegrator and its ResultsFields are read without null checks, so both must be
            // present before this is called.
            var results = easyIntegrator.ResultsFields;
            // A true ResultStatus gives "Transaction Successful" and false gives "Transaction
            // Declined".
            ResultTitle = results.ResultStatus ? "Transaction Successful" : "Transaction Declined";
            ApprovalNumber = results.ApprovalNumberResult;
            ResultMessage = results.ResultMessage;
        }
    }
}
