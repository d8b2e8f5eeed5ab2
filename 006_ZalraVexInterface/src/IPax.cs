namespace ZalraVex.Interface
{
    /// <summary>A PAX terminal driver (the MT30-S family, S80): the calls the EI server makes on it besides IDevice and IEmv.</summary>
    public interface IPax
    {
        /// <summary>True when the transaction screen opens in manual entry.</summary>
        bool DefaultToManual { get; }
        /// <summary>True when the last transaction ended in an error, so its duplicate-check record is kept for recovery.</summary>
        bool ErrorDetected { get; }

        /// <summary>The value of a terminal variable; "" when it cannot be read.</summary>
        string GetVariable(string varName);
        bool SetVariable(string varName, string varValue);
        /// <summary>True while the terminal is still processing, so the transaction cannot be cancelled yet.</summary>
        bool WaitingForResult();
        /// <summary>What the terminal last reported about the running transaction.</summary>
        PaxReportStatus GetCurrentDeviceStatus();
    }
}
