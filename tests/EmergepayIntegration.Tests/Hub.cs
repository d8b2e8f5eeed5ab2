using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EmergepayIntegration;
using HardwareLibrary;
using HardwareLibrary.Interfaces;
using IOC;
using RentaLia.Interfaces;
using SimpleInjector;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;

namespace EmergepayIntegration.Tests
{
    // The hub and the gateway client as the EI server's App registers them (the parts these tests
    // need), dialog handlers first, then IEasyIntegrator resolved.
    static class Hub
    {
        static readonly object Sync = new object();
        static IEasyIntegrator _ei;

        public static IEasyIntegrator Ei
        {
            get
            {
                lock (Sync)
                {
                    if (_ei != null) return _ei;
                    Kernel.Container.Options.DefaultScopedLifestyle = new ThreadScopedLifestyle();
                    Kernel.Container.Register<eiserver.BRITETECUtils>(Lifestyle.Singleton);
                    Kernel.Container.Register<IEasyIntegrator, EasyIntegrator>(Lifestyle.Singleton);
                    Kernel.Container.Register<IVtsClient, VtsClient>(Lifestyle.Transient);
                    Kernel.Container.Register<ITslClass, TSLClass>(Lifestyle.Transient);
                    Kernel.Container.Register<IEmergepay, Emergepay>(Lifestyle.Transient);
                    Kernel.Container.GetInstance<eiserver.BRITETECUtils>();
                    return _ei = Kernel.Container.GetInstance<IEasyIntegrator>();
                }
            }
        }


        /// <summary>A new transaction of the given type in the hub's TransFields.</summary>
        public static ITransFields Prepare(string transType)
        {
            Ei.Clear();
            Ei.TransFields.TransType = transType;
            return Ei.TransFields;
        }

        /// <summary>
        /// Runs the prepared transaction through the container's IEmergepay on a background thread,
        /// as the screens do, on a machine whose culture writes decimals with a comma.
        /// </summary>
        public static IEmergepayPaymentResponse Run()
        {
            return Task.Run(() =>
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                return Kernel.Container.GetInstance<IEmergepay>().RunTransaction();
            }).Result;
        }
    }
}
