/*
 * Gift-card variant of card entry that inherits the shared card-entry behaviour from
 * CardEntryViewModel and only changes how a manual edit affects a pending swipe.
 */
namespace RentaLia.ViewModels
{
    using ZalraVex.Interface;
    using RentaLia.Infrastructure.CardParsers;
    using RentaLia.Interfaces;
    using RentaLia.Interfaces.Models;

    public class GiftCardEntryViewModel : CardEntryViewModel, IGiftCardEntryViewModel
    {
        public GiftCardEntryViewModel(IEasyIntegrator easyIntegrator, GiftCardEntryModel giftCardEntryModel, Level2TaxModel taxModel, SavedPaymentsModel paymentsModel)
            : base(easyIntegrator, giftCardEntryModel, taxModel, paymentsModel)
        {
        }

        /// <inheritdoc />
        protected override void AbortSwipeOnManualEntry(string propertyName)
        {
            // Only an edit to CardData clears _swipeHandled; changes to any other property leave
            // it set.
            if (propertyName == nameof(CardEntryModel.CardData))
            {
                this._swipeHandled = false;
            }
        }
    }
}
