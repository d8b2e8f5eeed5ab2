namespace ZalraVex.Interface
{
    /// <summary>The report fetched for the request (HardwareLibrary.ReportsFields).</summary>
    public interface IReportsFields
    {
        string ReportData { get; set; }
    }
}
