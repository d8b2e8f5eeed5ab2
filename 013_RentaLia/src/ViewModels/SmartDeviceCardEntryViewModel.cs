/*
 * Card entry for a smart device. Whatever arrives in CardData is copied into CardNumber through a
 * PropertyChanged subscription on the card-entry model, and the move-focus command posts
 * MoveToNextFocus on the message bus. Clearing the form puts focus back on the card number, and
 * Dispose removes the subscription.
 */
namespace RentaLia.ViewModels
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using ZalraVex.Interface;
    using RentaLia.Interfaces;
    using RentaLia.Interfaces.Models;
    using RentaLia.ViewModels.Abstract;
    using Messaging;
    using Messaging.Messages;

    public class SmartDeviceCardEntryViewModel : CardEntryBaseViewModel, ISmartDeviceCardEntryViewModel
    {
        #region constructor

        public SmartDeviceCardEntryViewModel(IEasyIntegrator easyIntegrator,
            Level2TaxModel taxModel,
            CardEntryModel cardEntryModel,
            SavedPaymentsModel paymentsModel) : base(easyIntegrator)
        {
            TaxModel = taxModel;
            CardEntryModel = cardEntryModel;
            PaymentsModel = paymentsModel;
            MoveFocusCommand = new GalaSoft.MvvmLight.Command.RelayCommand(
                () => MessageBus.Send(new MoveToNextFocus()));

            CardEntryModel.PropertyChanged += CardEntryModelOnPropertyChanged;
        }

        #endregion constructor

        #region overridden methods

		/// <inheritdoc />
		protected override void Clear(ClearForm message)
		{
			base.Clear(message);

			// Setting the flag false and then true produces a change even when it was already
			// true, so a bound view sees the focus request again after each clear.
			CardEntryModel.CardNumberFocus = false;
			CardEntryModel.CardNumberFocus = true;
		}

		public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing releases the reference that the shared card-entry model holds to this
            // view model.
            CardEntryModel.PropertyChanged -= CardEntryModelOnPropertyChanged;
        }
        #endregion overridden methods

        #region property changed event handlers

        private void CardEntryModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CardData changes are copied, and a CardNumber change does not flow back, so the
            // handler does not loop.
            if (e.PropertyName == nameof(CardEntryModel.CardData))
            {
                CardEntryModel.CardNumber = CardEntryModel.CardData;
            }
        }

        #endregion property changed event handlers
    }
}
