using SimpleInjector;

namespace IOC
{
    /// <summary>
    /// Simple singleton class (with public container).
    /// </summary>
    public static class Kernel
    {
        /// <summary>
        /// Created once on first use of Kernel; every caller shares this one container.
        /// </summary>
        private static readonly Container _container = new Container();
        public static Container Container => _container;
    }
}
