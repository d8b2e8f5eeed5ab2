/*
 * Supplies the EMV screen view model, resolved from the IOC container whenever GetViewModel is
 * called.
 */
namespace RentaLia
{
    public class ProcessEmvViewModelFactory : IBritetecViewModelFactory
    {
        public Interfaces.IBritetecScreenViewModel GetViewModel()
        {
            return IOC.Kernel.Container.GetInstance<Interfaces.IEmvScreenViewModel>();
        }
    }
}
