/*
 * Builds, once, the IEasyIntegrator that every test shares. It adds the registrations to the
 * global Kernel container, resolves the utilities singleton, then resolves and caches the
 * integrator. Setup wraps Params attributes in a minimal CreditSale document with a pinpad device.
 */
using System.Net;
using System.Net.Sockets;
using HardwareLibrary;
using HardwareLibrary.Interfaces;
using IOC;
using SimpleInjector;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;

namespace HardwareLibrary.Tests
{
    // The hub as the EI server's App builds it: these parts' registrations in the shared container,
    // the dialog handlers first, then IEasyIntegrator resolved.
    static class Hub
    {
        static readonly object Sync = new object();
        static IEasyIntegrator _ei;

        public static IEasyIntegrator Ei
        {
            get
            {
                // The lock and the null check keep registration to a single pass. Registering the
                // same services again in the SimpleInjector container would throw, and so would
                // registering after it has already resolved instances.
                lock (Sync)
                {
                    if (_ei != null) return _ei;
                    Kernel.Container.Options.DefaultScopedLifestyle = new ThreadScopedLifestyle();
                    Kernel.Container.Register<eiserver.BRITETECUtils>(Lifestyle.Singleton);
                    Kernel.Container.Register<IEasyIntegrator, EasyIntegrator>(Lifestyle.Singleton);
                    Kernel.Container.Register<IVtsClient, VtsClient>(Lifestyle.Transient);
                    Kernel.Container.Register<ITslClass, TSLClass>(Lifestyle.Transient);
                    Kernel.Container.Register<ICustomer, Customer>(Lifestyle.Transient);
                    Kernel.Container.Register<ServerlessGiftIntegration.IServerlessGift, ServerlessGiftIntegration.ServerlessGift>(Lifestyle.Transient);
                    // The utilities singleton is resolved before the integrator, so it already
                    // exists when the integrator is built.
                    Kernel.Container.GetInstance<eiserver.BRITETECUtils>();
                    return _ei = Kernel.Container.GetInstance<IEasyIntegrator>();
                }
            }
        }

        /// <summary>
        /// paramsAttributes is pasted in as raw text, so any quotes inside its values must already
        /// be XML-escaped.
        /// </summary>
        public static string Setup(string paramsAttributes)
        {
            return "<Document Command=\"CreditSale\"><Params " + paramsAttributes + " />" +
                   "<Devices><Pinpads SelectedDevice=\"MP200\" /></Devices></Document>";
        }

    }
}
