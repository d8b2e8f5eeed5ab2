using System;
using System.IO;
using Messaging;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// The report fetched for the request, returned to the POS. GetReport fills it from TSL; the
    /// ...ToFile commands fetch a TSL report of the location (TSLClass.GetReport) and write it to
    /// the request's file. When they fail, ReportData holds the reason (the EI server answers it as
    /// the result message).
    /// </summary>
    public class ReportsFields : IReportsFields
    {
        /// <summary>The TSL report of the transactions not yet closed in a batch.</summary>
        public const string OPEN_BATCH_REPORT = "OpenBatch";
        /// <summary>The TSL report of the transactions between two dates.</summary>
        public const string TRANSACTIONS_REPORT = "Transactions";

        private readonly IEasyIntegrator _easyIntegrator;

        public string ReportData { get; set; } = "";

        public ReportsFields(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        public bool ReportOpenBatchToFile(string fileName)
        {
            return ReportToFile(OPEN_BATCH_REPORT, fileName, "", "");
        }

        public bool ReportTransactionsToFile(string fileName, string fromDate, string toDate)
        {
            return ReportToFile(TRANSACTIONS_REPORT, fileName, fromDate, toDate);
        }

        /// <summary>
        /// Fetches the report (in the request's Format, Text by default) and writes it to the file;
        /// the outcome goes to ResultsFields.
        /// </summary>
        private bool ReportToFile(string reportName, string fileName, string fromDate, string toDate)
        {
            var results = _easyIntegrator.ResultsFields;
            try
            {
                var transFields = _easyIntegrator.TransFields;
                transFields.ReportName = reportName;
                transFields.fromDate = fromDate;
                transFields.toDate = toDate;
                results.ResultMessage = "";
                if (!IOC.Kernel.Container.GetInstance<ITslClass>().GetReport())
                    return Failed(string.IsNullOrWhiteSpace(results.ResultMessage) ? "Unable to get the " + reportName + " report." : results.ResultMessage);
                File.WriteAllText(fileName, ReportData);
                results.ResultStatus = true;
                results.ResultMessage = "Report saved to " + fileName;
                return true;
            }
            catch (Exception e)
            {
                _easyIntegrator.Log.log("Exception in ReportsFields.ReportToFile : " + e.Message, Verbosity.Exceptions);
                return Failed(e.Message);
            }
        }

        private bool Failed(string message)
        {
            ReportData = message;
            _easyIntegrator.ResultsFields.setException(message);
            return false;
        }
    }
}
