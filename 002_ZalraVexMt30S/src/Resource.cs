/*
 * Looks the driver's strings up in the embedded resources named ZalraVex.Mt30S.Resource, creating
 * the ResourceManager on first use and reading DeviceName in the culture Culture holds.
 */
namespace ZalraVex.Mt30S
{
    using System.Globalization;
    using System.Resources;

    /// <summary>The driver's resources (Resource.resx): its name, capabilities, type and picture, as BritetecHAL lists devices.</summary>
    internal class Resource
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on the first read only; every later read reuses the same
                // one.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ZalraVex.Mt30S.Resource", typeof(Resource).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// While Culture is null, GetString looks strings up in the current thread's UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string DeviceName => ResourceManager.GetString("DeviceName", Culture);
    }
}
