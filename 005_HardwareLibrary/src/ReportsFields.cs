using System;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The report fetched for the request (GetReport), returned to the POS.</summary>
    public class ReportsFields : IReportsFields
    {
        public string ReportData { get; set; } = "";

        // The gateway's reports come with the transaction commands (issue 10).
        public bool ReportOpenBatchToFile(string fileName)
        {
            throw new NotImplementedException("issue 10");
        }

        public bool ReportTransactionsToFile(string fileName, string fromDate, string toDate)
        {
            throw new NotImplementedException("issue 10");
        }
    }
}
