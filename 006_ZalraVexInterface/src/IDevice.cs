namespace ZalraVex.Interface
{
    /// <summary>A card device driver (ZalraVex.*.dll, loaded by BritetecHAL).</summary>
    public interface IDevice
    {
        /// <summary>The id the current transaction is reported under.</summary>
        string UniqueTransId { get; set; }
    }
}
