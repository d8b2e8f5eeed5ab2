namespace ZalraVex.Interface
{
    /// <summary>The Clover terminal model, stored as the SubType attribute of the Clover settings
    /// (the settings panel always writes Flex).</summary>
    public enum CloverDeviceType
    {
        Flex
    }

    /// <summary>How the Clover terminal is reached; TCP (the network) is the default.</summary>
    public enum CloverCommType
    {
        TCP = 0,
        USB
    }
}
