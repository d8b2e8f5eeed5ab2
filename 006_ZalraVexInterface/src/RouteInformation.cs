namespace ZalraVex.Interface
{
    /// <summary>Which way a transaction result came (ResultsFields.Route, reported to TSL).</summary>
    public enum RouteInformation
    {
        None,
        /// <summary>From the card device.</summary>
        Device
    }
}
