namespace ZalraVex.Interface
{
    /// <summary>The status a PAX terminal reports while a payment runs (its number as reported).</summary>
    public enum PaxReportStatus
    {
        /// <summary>Waiting for the customer to present the card; the transaction can still be cancelled.</summary>
        ReadyForCardInput = 0
    }
}
