using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>
    /// Gives the stand-alone results window its view model, resolved from the container on each
    /// call, so the lifetime follows that registration.
    /// </summary>
    public class ResultsWindowViewModelFactory : IBritetecViewModelFactory
    {
        public IBritetecScreenViewModel GetViewModel()
        {
            return IOC.Kernel.Container.GetInstance<IResultsWindowViewModel>();
        }
    }
}
