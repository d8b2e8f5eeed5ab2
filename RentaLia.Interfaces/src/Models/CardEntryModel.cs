using System.Windows.Media;
using ZalraVex.Interface;

namespace RentaLia.Interfaces.Models
{
    /// <summary>
    /// What the card-entry panel shows and collects: the card (swiped or keyed), name, expiry,
    /// CVV, address, zip, last four digits and voice-authorisation code, with the flags that show
    /// or hide each field.
    /// </summary>
    public class CardEntryModel : ModelBase
    {
        private string _cardData, _cardNumber, _cardName, _expirationDate, _cvvCode, _address, _zipCode, _lastFour, _authCode, _cardNickname;
        private bool _isSwipe, _isVoiceAuth, _checkAvs, _skipSignature, _cardNumberFocus, _lastFourFocus, _lastFourInvalid, _voiceAuthFocus;
        private bool _canEditCardName = true, _isInputDisabled;
        private bool _showCardName = true, _showAddress, _showZip, _showLastFour, _showExpirationDate = true, _showCvvCode = true, _showVoiceAuth, _showSkipSignature, _showCardNickname;
        private ImageSource _cardTypeImage;

        public CardEntryModel(IEasyIntegrator easyIntegrator)
        {
            if (easyIntegrator != null) Reinitialize(easyIntegrator);
        }

        /// <summary>The card as entered: the raw swipe when IsSwipe, else the keyed number.</summary>
        public string CardData { get => _cardData; set => Set(ref _cardData, value); }
        /// <summary>The card number alone (keyed, or taken from the swipe).</summary>
        public string CardNumber { get => _cardNumber; set => Set(ref _cardNumber, value); }
        public string CardName { get => _cardName; set => Set(ref _cardName, value); }
        /// <summary>MMYY.</summary>
        public string ExpirationDate { get => _expirationDate; set => Set(ref _expirationDate, value); }
        public string CvvCode { get => _cvvCode; set => Set(ref _cvvCode, value); }
        public string Address { get => _address; set => Set(ref _address, value); }
        public string ZipCode { get => _zipCode; set => Set(ref _zipCode, value); }
        public string LastFour { get => _lastFour; set => Set(ref _lastFour, value); }
        public string AuthCode { get => _authCode; set => Set(ref _authCode, value); }
        public string CardNickname { get => _cardNickname; set => Set(ref _cardNickname, value); }

        public bool IsSwipe { get => _isSwipe; set => Set(ref _isSwipe, value); }
        public bool IsVoiceAuth { get => _isVoiceAuth; set => Set(ref _isVoiceAuth, value); }
        public bool CheckAvs { get => _checkAvs; set => Set(ref _checkAvs, value); }
        public bool SkipSignature { get => _skipSignature; set => Set(ref _skipSignature, value); }

        public bool CardNumberFocus { get => _cardNumberFocus; set => Set(ref _cardNumberFocus, value); }
        public bool LastFourFocus { get => _lastFourFocus; set => Set(ref _lastFourFocus, value); }
        public bool LastFourInvalid { get => _lastFourInvalid; set => Set(ref _lastFourInvalid, value); }
        public bool VoiceAuthFocus { get => _voiceAuthFocus; set => Set(ref _voiceAuthFocus, value); }
        public bool CanEditCardName { get => _canEditCardName; set => Set(ref _canEditCardName, value); }
        /// <summary>True while the panel takes no input (a device is working).</summary>
        public bool IsInputDisabled { get => _isInputDisabled; set => Set(ref _isInputDisabled, value); }

        public bool ShowCardName { get => _showCardName; set => Set(ref _showCardName, value); }
        public bool ShowAddress { get => _showAddress; set => Set(ref _showAddress, value); }
        public bool ShowZip { get => _showZip; set => Set(ref _showZip, value); }
        public bool ShowLastFour { get => _showLastFour; set => Set(ref _showLastFour, value); }
        public bool ShowExpirationDate { get => _showExpirationDate; set => Set(ref _showExpirationDate, value); }
        public bool ShowCvvCode { get => _showCvvCode; set => Set(ref _showCvvCode, value); }
        public bool ShowVoiceAuth { get => _showVoiceAuth; set => Set(ref _showVoiceAuth, value); }
        public bool ShowSkipSignature { get => _showSkipSignature; set => Set(ref _showSkipSignature, value); }
        public bool ShowCardNickname { get => _showCardNickname; set => Set(ref _showCardNickname, value); }

        /// <summary>Logo of the card brand, set once the card type is known.</summary>
        public ImageSource CardTypeImage { get => _cardTypeImage; set => Set(ref _cardTypeImage, value); }

        /// <summary>
        /// Clears what was entered and starts again: the name comes from the transaction's billing
        /// name, focus goes to the card number, and the card-name and nickname fields follow the
        /// configuration.
        /// </summary>
        public void Reinitialize(IEasyIntegrator easyIntegrator)
        {
            CardData = CardNumber = ExpirationDate = CvvCode = Address = ZipCode = LastFour = AuthCode = CardNickname = string.Empty;
            CardName = easyIntegrator?.TransFields?.BillingName ?? string.Empty;
            IsSwipe = IsVoiceAuth = CheckAvs = SkipSignature = false;
            LastFourFocus = LastFourInvalid = VoiceAuthFocus = false;
            IsInputDisabled = false;
            CanEditCardName = true;
            CardTypeImage = null;
            if (easyIntegrator?.ConfigFields != null)
            {
                ShowCardNickname = easyIntegrator.ConfigFields.UseCardNickname;
                ShowVoiceAuth = !easyIntegrator.ConfigFields.DisableVoiceAuth;
            }
            CardNumberFocus = true;
        }

        /// <summary>Stops (true) or allows (false) input in the panel.</summary>
        public void disableCardEntryInput(bool disable)
        {
            IsInputDisabled = disable;
        }
    }

    /// <summary>The gift-card panel's model: a card entry with the same fields.</summary>
    public class GiftCardEntryModel : CardEntryModel
    {
        public GiftCardEntryModel(IEasyIntegrator easyIntegrator) : base(easyIntegrator)
        {
        }
    }
}
