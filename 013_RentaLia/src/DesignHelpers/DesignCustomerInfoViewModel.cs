using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;

namespace RentaLia.DesignHelpers
{
    /// <summary>
    /// Design-time customer header for previewing dialogs that show CustomerInfoView; it holds a
    /// customer model with no integrator behind it.
    /// </summary>
    public class DesignCustomerInfoViewModel : ICustomerInfoViewModel
    {
        public CustomerInfoModel CustomerInfoModel { get; } = new CustomerInfoModel(null);

        public void Dispose()
        {
        }
    }
}
