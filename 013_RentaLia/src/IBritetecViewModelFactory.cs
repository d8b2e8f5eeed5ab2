using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>Gives a BritetecScreen the view model it shows.</summary>
    public interface IBritetecViewModelFactory
    {
        /// <summary>The view model to show, or null when none fits the request.</summary>
        IBritetecScreenViewModel GetViewModel();
    }
}
