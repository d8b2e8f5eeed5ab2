using IOC;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>Guards settings changes with the Setup password.</summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// Asks for the password (IEnterPassword, which checks it against the stored one, or the
        /// test-mode one when IsTestModeSecurity is set); true only when it was entered correctly.
        /// </summary>
        public static bool CheckSecurity(IEasyIntegrator easyIntegrator)
        {
            using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
            using (var enterPassword = Kernel.Container.GetInstance<IEnterPassword>())
            {
                return enterPassword.ShowDialog() == true;
            }
        }
    }
}
