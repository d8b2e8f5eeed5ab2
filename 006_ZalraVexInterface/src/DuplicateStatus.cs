namespace ZalraVex.Interface
{
    /// <summary>What the duplicate check found before a PAX transaction (IPaxDupChecker.IsDuplicateDetected).</summary>
    public enum DuplicateStatus
    {
        /// <summary>No unfinished transaction is on record: the transaction starts.</summary>
        Start,
        /// <summary>A transaction for the same amount was begun and never completed.</summary>
        Unfinished,
        /// <summary>A transaction for another amount was begun and never completed.</summary>
        Duplicate
    }
}
