namespace ZalraVex.Interface.Properties
{
    /// <summary>
    /// Names of the PAX idle-screen images the VTS service keeps per terminal model, as asked for
    /// when an image is downloaded for a location.
    /// </summary>
    public static class Resource
    {
        public static string S300 => "S300";
        public static string D210 => "D210";
        public static string MT30S => "MT30S";
    }
}
