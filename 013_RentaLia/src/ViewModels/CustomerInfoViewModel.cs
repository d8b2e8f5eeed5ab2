/*
 * Exposes one CustomerInfoModel for binding on the current dispatcher. The constructor assigns the
 * model it is given, and the setter raises PropertyChanged only when the new model is not Equals
 * to the old one.
 */
namespace RentaLia.ViewModels
{
	using System.Windows.Threading;
	using RentaLia.Interfaces;
	using RentaLia.Interfaces.Models;
	using RentaLia.ViewModels.Abstract;

	public class CustomerInfoViewModel : ViewModelBase, ICustomerInfoViewModel
	{
		private CustomerInfoModel _customerInfoModel;
		public CustomerInfoModel CustomerInfoModel
		{
			get => _customerInfoModel;
			set {
				if (Equals(_customerInfoModel, value)) 
					return;
				_customerInfoModel = value;
				OnPropertyChanged(nameof(CustomerInfoModel));
			}
		}

		public CustomerInfoViewModel(CustomerInfoModel customerInfoModel) : base(Dispatcher.CurrentDispatcher)
		{
			CustomerInfoModel = customerInfoModel;
		}
	}
}
