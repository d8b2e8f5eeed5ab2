/*
 * Holds the ACH entry form's state for binding. The injected AchModel and PaymentsModel are
 * exposed through properties that raise a change notification only when the new value differs
 * under Equals. Both ClearForm and ClearAchForm on the message bus lead to Clear, which
 * reinitializes the existing AchModel with the integrator, geo-data and ACH services the
 * constructor received.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using RentaLia.Views;
using ZalraVex.Interface;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels {
    public class AchEntryViewModel : ViewModelBase, ICheckEntryViewModel {
        private readonly IEasyIntegrator _easyIntegrator;
        private readonly IGeoDataService _geoDataService;
        private readonly IAchService _achService;

        private AchEntryModel _achModel;
        public AchEntryModel AchModel {
            get => _achModel;
            private set {
                if (Equals(_achModel, value))
                    return;
                _achModel = value;
                OnPropertyChanged(nameof(AchModel));
            }
        }
        
        private SavedPaymentsModel _paymentsModel;
        public SavedPaymentsModel PaymentsModel {
            get => _paymentsModel;
            private set {
                if (Equals(_paymentsModel, value))
                    return;
                _paymentsModel = value;
                OnPropertyChanged(nameof(PaymentsModel));
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public AchEntryViewModel(
            AchEntryModel achModel,
            SavedPaymentsModel paymentsModel,
            IEasyIntegrator easyIntegrator,
            IGeoDataService geoDataService,
            IAchService achService) : base(Dispatcher.CurrentDispatcher) {
            
            AchModel = achModel;
            PaymentsModel = paymentsModel;
            _easyIntegrator = easyIntegrator;
            _geoDataService = geoDataService;
            _achService = achService;
            MessageBus.Receive<ClearForm>(
                    this, 
                    _ => Clear());
            MessageBus.Receive<ClearAchForm>(
                this, 
                _ => Clear());
        }

        /// <summary>
        /// Calls Reinitialize on the current model instead of assigning a new one, so the AchModel
        /// setter raises no notification and bindings keep the same instance.
        /// </summary>
        private void Clear() {
            AchModel.Reinitialize(_easyIntegrator, _geoDataService, _achService);
        }

        /// <summary>
        /// The method is empty, so the two MessageBus subscriptions made in the constructor are not
        /// released here.
        /// </summary>
        public override void Dispose() {
        }
    }
}
