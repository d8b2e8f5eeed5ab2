namespace ZalraVex.Interface
{
    /// <summary>
    /// Where transactions are reported. TSL reporting (HardwareLibrary.TSLClass) has a URL for the
    /// first five, Emergepay for the five after them (Localhostapi too).
    /// </summary>
    public enum eReportingEndpoint
    {
        Production,
        Preview,
        Localhostapi,
        Dev,
        Staging,
        ProductionConservative,
        ProductionAggressive,
        DevelopmentConservative,
        DevelopmentAggressive,
        SoftwareTest
    }
}
