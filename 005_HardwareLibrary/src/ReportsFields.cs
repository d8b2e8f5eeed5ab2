using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>The report fetched for the request (GetReport), returned to the POS.</summary>
    public class ReportsFields : IReportsFields
    {
        public string ReportData { get; set; } = "";
    }
}
