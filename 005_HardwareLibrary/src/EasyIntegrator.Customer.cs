using ZalraVex.Interface;

namespace HardwareLibrary
{
    public partial class EasyIntegrator
    {
        private ICustomer _customer;

        /// <summary>
        /// The customer vault, resolved from the container (the EI server registers ICustomer) the
        /// first time it is used.
        /// </summary>
        public ICustomer Customer => _customer ?? (_customer = IOC.Kernel.Container.GetInstance<ICustomer>());
    }
}
