/*
 * Resolves the screen's view model as ICustomerTransactionViewModel from the IOC container on each
 * call.
 */
using RentaLia.Interfaces;

namespace RentaLia
{
    public class CustomerTransactionViewModelFactory : IBritetecViewModelFactory
    {
        public IBritetecScreenViewModel GetViewModel() { return IOC.Kernel.Container.GetInstance<ICustomerTransactionViewModel>(); }
    }
}
