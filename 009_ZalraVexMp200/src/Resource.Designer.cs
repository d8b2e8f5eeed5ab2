namespace ZalraVex.Mp200
{
    using System.Globalization;
    using System.Resources;

    /// <summary>The texts of Resource.resx (the driver's description).</summary>
    internal class Resource
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ZalraVex.Mp200.Resource", typeof(Resource).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string DeviceName => ResourceManager.GetString("DeviceName", Culture);
    }
}
