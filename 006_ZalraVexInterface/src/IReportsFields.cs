namespace ZalraVex.Interface
{
    /// <summary>The report fetched for the request (HardwareLibrary.ReportsFields).</summary>
    public interface IReportsFields
    {
        string ReportData { get; set; }

        /// <summary>Writes the gateway's open-batch report to the file; false when it could not be had.</summary>
        bool ReportOpenBatchToFile(string fileName);
        /// <summary>Writes the gateway's transactions between the dates to the file.</summary>
        bool ReportTransactionsToFile(string fileName, string fromDate, string toDate);
    }
}
