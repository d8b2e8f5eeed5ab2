/*
 * Serves as a base for card entry view models. It holds the tax, card entry and saved payments
 * models and three bindable commands, each raising a change notification only when its value
 * changes. The constructor subscribes to both ClearForm and ClearCreditForm with one Clear
 * handler. Clear resets the tax fields from EasyIntegrator.TransFields and reinitialises the card
 * entry model; derived classes may override it to extend the reset.
 */
namespace RentaLia.ViewModels.Abstract
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Input;
    using System.Windows.Threading;
    using FentaNix;
    using ZalraVex.Interface;
    using RentaLia.Interfaces;
    using RentaLia.Interfaces.Models;
    using JetBrains.Annotations;
    using Messaging;
    using Messaging.Messages;

    [UsedImplicitly]
    public abstract class CardEntryBaseViewModel : ViewModelBase, ICardEntryViewModel, ILevel2TaxViewModel
    {
        [CanBeNull] private Level2TaxModel _TaxModel;
        [CanBeNull] private CardEntryModel _CardEntryModel;
        [CanBeNull] private SavedPaymentsModel _PaymentsModel;
        protected readonly IEasyIntegrator EasyIntegrator;
        [CanBeNull] private ICommand _VoiceAuthCheckedCommand;
        [CanBeNull] private ICommand _MoveFocusCommand;
        [CanBeNull] private ICommand _CardEnteredCommand;

        [CanBeNull]
        public Level2TaxModel TaxModel
        {
            get => _TaxModel;
            set
            {
                if (Equals(_TaxModel, value)) return;
                _TaxModel = value;
                OnPropertyChanged(Cr.TaxModel);
            }
        }

        [CanBeNull]
        public CardEntryModel CardEntryModel
        {
            get => _CardEntryModel;
            set
            {
                if (Equals(_CardEntryModel, value)) return;
                _CardEntryModel = value;
                OnPropertyChanged(Cr.CardEntryModel);
            }
        }

        [CanBeNull]
        public SavedPaymentsModel PaymentsModel
        {
            get => _PaymentsModel;
            set
            {
                if (Equals(_PaymentsModel, value)) return;
                _PaymentsModel = value;
                OnPropertyChanged(Cr.PaymentsModel);
            }
        }

        [CanBeNull]
        public ICommand VoiceAuthCheckedCommand
        {
            get => _VoiceAuthCheckedCommand;
            set
            {
                if (Equals(_VoiceAuthCheckedCommand, value)) return;
                _VoiceAuthCheckedCommand = value;
                OnPropertyChanged(Cr.VoiceAuthCheckedCommand);
            }
        }

        [CanBeNull]
        public ICommand MoveFocusCommand
        {
            get => _MoveFocusCommand;
            set
            {
                if (Equals(_MoveFocusCommand, value)) return;
                _MoveFocusCommand = value;
                OnPropertyChanged(Cr.MoveFocusCommand);
            }
        }

        [CanBeNull]
        public ICommand CardEnteredCommand
        {
            get => _CardEnteredCommand;
            set
            {
                if (Equals(_CardEnteredCommand, value)) return;
                _CardEnteredCommand = value;
                OnPropertyChanged(Cr.CardEnteredCommand);
            }
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher returns the dispatcher of the constructing thread, creating
        /// one if that thread has none, so the base is tied to whichever thread builds this view
        /// model.
        /// </summary>
        protected CardEntryBaseViewModel([NotNull] IEasyIntegrator easyIntegrator) : base(Dispatcher.CurrentDispatcher)
        {
            EasyIntegrator = easyIntegrator;
            MessageBus.Receive<ClearForm>(this, Clear);
            // Clear takes ClearForm, yet it is accepted as a ClearCreditForm handler. That
            // compiles only if ClearCreditForm converts to ClearForm by reference, so both
            // messages take the same reset path.
            MessageBus.Receive<ClearCreditForm>(this, Clear);
        }

        /// <summary>
        /// TaxModel and CardEntryModel are marked CanBeNull but are dereferenced here, so both must
        /// be assigned before either clear message arrives.
        /// </summary>
        protected virtual void Clear(ClearForm message)
        {
            // The tax, order number and customer code go back to what the transaction fields hold,
            // not to empty.
            TaxModel.TaxAmount = EasyIntegrator.TransFields.Level2Tax.FormatAsAmount();
            TaxModel.OrderNumber = EasyIntegrator.TransFields.Level2OrderNumber;
            TaxModel.CustomerCode = EasyIntegrator.TransFields.Level2CustomerCode;
            CardEntryModel.Reinitialize(EasyIntegrator);
        }
    }
}
