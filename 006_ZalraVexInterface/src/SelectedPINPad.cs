namespace ZalraVex.Interface
{
    /// <summary>The card device (family) a signature or transaction comes from.</summary>
    public enum SelectedPINPad
    {
        None,
        A920,
        Clover,
        Ingenico,
        Magtek,
        VantivEncryptedDevice,
        Acculynk,
        LanePro,
        MP200,
        Mt30S,
        S80,
        TransLink,
        Vx820
    }
}
