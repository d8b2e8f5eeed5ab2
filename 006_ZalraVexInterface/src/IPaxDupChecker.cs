namespace ZalraVex.Interface
{
    /// <summary>
    /// Guards one PAX transaction against being lost or run twice after a disconnection: it is
    /// recorded when begun and dropped when completed, so a record still there at the next
    /// transaction is one that never finished (HardwareLibrary.PaxDupChecker).
    /// </summary>
    public interface IPaxDupChecker
    {
        DuplicateStatus IsDuplicateDetected();
        void BeginTransaction();
        void CompleteTransaction();
    }
}
