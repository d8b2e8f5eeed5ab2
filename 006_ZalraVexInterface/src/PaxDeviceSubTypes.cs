namespace ZalraVex.Interface
{
    /// <summary>The model of the PAX device in use, as the device reports it (for example "S300").</summary>
    public static class PaxDeviceSubTypes
    {
        public static string CurrentPaxDeviceSubtype { get; set; }

        public static void ClearCurrentPaxDeviceSubtype()
        {
            CurrentPaxDeviceSubtype = string.Empty;
        }
    }
}
