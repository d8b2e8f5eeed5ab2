namespace ZalraVex.Interface
{
    using System.Globalization;
    using System.Resources;

    /// <summary>The error texts of Errors.resx.</summary>
    public class Errors
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ZalraVex.Interface.Errors", typeof(Errors).Assembly);
                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string Invalid_date => ResourceManager.GetString("Invalid_date", Culture);
        public static string Device_connection_error => ResourceManager.GetString("Device_connection_error", Culture);
        public static string Clover_connection_error => ResourceManager.GetString("Clover_connection_error", Culture);
        public static string Clover_check_snpd_app => ResourceManager.GetString("Clover_check_snpd_app", Culture);
        public static string VoiceAuthWarning => ResourceManager.GetString("VoiceAuthWarning", Culture);
    }
}
