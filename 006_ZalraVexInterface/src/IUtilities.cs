namespace ZalraVex.Interface
{
    /// <summary>Signature helpers of the hub (HardwareLibrary.Utilities).</summary>
    public interface IUtilities
    {
        /// <summary>Shows the signature in the signature screen and waits until it is closed.</summary>
        void ShowSignature(string signature);
        /// <summary>How much smaller (percent, 0-100) saved signature images are.</summary>
        int SignatureReduction { get; set; }
    }
}
