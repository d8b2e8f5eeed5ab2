namespace ZalraVex.Interface
{
    /// <summary>Where a device stands with the customer's signature of the current transaction.</summary>
    public enum SignatureState
    {
        /// <summary>No signature taken.</summary>
        NoSig
    }
}
