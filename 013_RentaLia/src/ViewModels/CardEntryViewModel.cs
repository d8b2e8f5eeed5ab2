/*
 * Drives card entry, taking card data from swipe messages on the bus or from the entry command and
 * deciding whether it is a track swipe or a typed number. A swipe is parsed by the integrator and
 * may go straight to processing; a failed parse clears the fields. Edits to the card data field
 * feed back to the pinpad through the model's PropertyChanged event: clearing it prepares the
 * devices again, and typing sends one abort. _swipeHandled and _pinpadOffline carry this state
 * between the handlers, and field visibility follows the entry type through SetupForEntryType.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using System.Security;
using RentaLia.Interfaces.Models;
using RentaLia.ViewModels.Abstract;
using System.Threading;

namespace RentaLia.ViewModels {

	public class CardEntryViewModel : CardEntryBaseViewModel {

		/// <summary>
		/// Read from Devices/Pinpads in the document parameters; a name containing MT30 adds
		/// blocking sleeps around device resets and cancellation.
		/// </summary>
		private readonly string _selectedPinpad;
		/// <summary>
		/// True once an abort has been sent for manual typing, so later keystrokes send nothing
		/// until the devices are prepared again.
		/// </summary>
		private bool _pinpadOffline;
		private bool _deviceFirstInitialized;
		private readonly TransFeatures _features;
		private bool _voiceAuthWarningShown = false;
		/// <summary>
		/// Set after a successful parse; CheckSwipe does nothing while it is true, and Clear or any
		/// card data change resets it.
		/// </summary>
		protected bool _swipeHandled = false;

		public CardEntryViewModel(IEasyIntegrator easyIntegrator,
									CardEntryModel cardEntryModel,
									Level2TaxModel taxModel,
									SavedPaymentsModel paymentsModel) : 
			base(easyIntegrator) {

			// Read once here, so SetupForEntryType always uses the features fetched at
			// construction.
			_features = EasyIntegrator.GetFeaturesForTransactionType();

			CardEntryModel = cardEntryModel;
			// Routes card data edits to AbortSwipeOnManualEntry; Dispose removes this handler.
			CardEntryModel.PropertyChanged += CardEntryModel_OnPropertyChanged;

			TaxModel = taxModel;
			PaymentsModel = paymentsModel;

			MoveFocusCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => Messaging.MessageBus.Send(new Messaging.Messages.MoveToNextFocus()));
			CardEnteredCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => OnSwipeRecieved(CardEntryModel.CardData));

			var devicesElement = StaticMethods.GetElement(easyIntegrator.DocParams.DocumentElement, "Devices");
			var pinpadElement = StaticMethods.GetElement(devicesElement, "Pinpads");
			_selectedPinpad = StaticMethods.GetField(pinpadElement, "SelectedDevice");

			Messaging.MessageBus.Receive<Messaging.Messages.SwipeReceived>(this, message => OnSwipeRecieved(message.Swipe));
			Messaging.MessageBus.Receive<Messaging.Messages.UpdateCardType>(this, UpdateCardType);
			Messaging.MessageBus.Receive<Messaging.Messages.IncompleteSwipe>(this, HandleIncompleteSwipe);

			Messaging.MessageBus.Receive<Messaging.Messages.CancelTransaction>(this, message => Cancel());
			Messaging.MessageBus.Receive<Messaging.Messages.SoftwareCancel>(this, message => Cancel());
			Messaging.MessageBus.Receive<Messaging.Messages.UpdateBillingName>(this, message => { CardEntryModel.CardName = message.BillingName; });
			Messaging.MessageBus.Receive<Messaging.Messages.UpdateCardNumber>(this, cardNumber => { CardEntryModel.CardNumber = cardNumber.CardNumber; });
			Messaging.MessageBus.Receive<Messaging.Messages.UpdateExpDate>(this, expDate => { CardEntryModel.ExpirationDate = expDate.ExpDate; });

			VoiceAuthCheckedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(VoiceAuthChecked);
			CardEntryModel.CardNumberFocus = true;

			Dispatch(() => {
				EasyIntegrator.PrepareDevices();
				_deviceFirstInitialized = true;
				_pinpadOffline = false;
				if (CardEntryModel.IsVoiceAuth) {
					VoiceAuthChecked();
				}

				Messaging.MessageBus.Send(new Messaging.Messages.TryActivateWindow());
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		protected override void Clear(Messaging.Messages.ClearForm message) {
			base.Clear(message);
			// Rebuilt because OnSwipeRecieved sets the command to null while a swipe is checked.
			CardEnteredCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => OnSwipeRecieved(CardEntryModel.CardData));
			_swipeHandled = false;
			SetupForEntryType(CardEntryModel.IsSwipe);
			// Turning focus off before on makes the flag change even when it was already true.
			CardEntryModel.CardNumberFocus = false;
			CardEntryModel.CardNumberFocus = true;
		}

		private void OnSwipeRecieved(string swipe) {
			// Nulling the command and dropping the swipe listener keeps a second swipe from
			// re-entering while this one is checked; both come back only if the swipe was not
			// handled.
			CardEnteredCommand = null;

			Messaging.MessageBus.UnRegister<Messaging.Messages.SwipeReceived>(this);
			// If this raises PropertyChanged, AbortSwipeOnManualEntry runs first and resets
			// _swipeHandled before CheckSwipe reads it.
			CardEntryModel.CardData = swipe;

			CheckSwipe();

			if (!_swipeHandled) {
				Messaging.MessageBus.Receive<Messaging.Messages.SwipeReceived>(this, message => OnSwipeRecieved(message.Swipe));
				CardEnteredCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => OnSwipeRecieved(CardEntryModel.CardData));
			}
		}

		private void VoiceAuthChecked() {
			// Shown at most once per view model; Clear does not reset the flag.
			if (CardEntryModel.IsVoiceAuth && !_voiceAuthWarningShown) {
				Messaging.MessageBus.Send(new Messaging.Messages.ShowAlertMessage() { Message = Errors.VoiceAuthWarning });
				_voiceAuthWarningShown = true;
			}
		}

		protected void CardEntryModel_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			AbortSwipeOnManualEntry(e.PropertyName);
		}
		protected virtual void AbortSwipeOnManualEntry(string propertyName) {
			if (propertyName == "CardData") {
				// An empty field means the entry was cleared, so the devices are prepared again
				// and the pinpad counts as online.
				if (CardEntryModel.CardData == string.Empty) {
					// With an MT30, and only after the first prepare, this blocks the calling
					// thread for 2 seconds.
					if (_selectedPinpad.ToUpper().Contains("MT30") && _deviceFirstInitialized) System.Threading.Thread.Sleep(2000);
					EasyIntegrator.PrepareDevices();
					_deviceFirstInitialized = true;
					Messaging.MessageBus.Send(new Messaging.Messages.TryActivateWindow());
					_pinpadOffline = false;
				} else if (!_pinpadOffline) {
					Messaging.MessageBus.Send(new Messaging.Messages.AbortCurrent());
					_pinpadOffline = true;
				}

				_swipeHandled = false;
			}
		}

		private void CheckSwipe() {
			if (CardEntryModel.CardData == null || _swipeHandled) return;

			var swipe = CardEntryModel.CardData.Trim();
			Swipe.normalize(ref swipe);

			// Written back so the field shows the normalized text; this write also passes through
			// AbortSwipeOnManualEntry.
			CardEntryModel.CardData = swipe;
			// && binds tighter than ||, so data is a swipe if it starts with a track 1 or track 2
			// start and ends with the track 2 end, or if it was encrypted; a plain digit string
			// matches neither and counts as typed.
			var isSwipe = (swipe.StartsWith(Swipe.T1_START) || swipe.StartsWith(Swipe.T2_START)) &&
				swipe.EndsWith(Swipe.T2_END) || Swipe.wasSwipeEncrypted(swipe);

			SetupForEntryType(isSwipe);

			if (isSwipe) {
				if (CardEntryModel.IsVoiceAuth && string.IsNullOrWhiteSpace(CardEntryModel.AuthCode)) {
					Messaging.MessageBus.Send(new Messaging.Messages.ShowAlertMessage() { Message = "Voice Authorization Code Required" });
				}

				EasyIntegrator.TransFields.isSwipe = false;

				if (EasyIntegrator.ParseSwipe(swipe)) {
					// With ProcessAfterSwipe, the swipe data is cleared and Process is clicked
					// through messages, so a good swipe goes straight to processing.
					if (EasyIntegrator.ConfigFields.ProcessAfterSwipe) {
						Messaging.MessageBus.Send(new Messaging.Messages.ClearSwipeData());
						Messaging.MessageBus.Send(new Messaging.Messages.ClickProcess());
					}
					_swipeHandled = true;

				} else {
					Messaging.MessageBus.Send(new Messaging.Messages.UpdateProgressLabel() { Text = Strings.UnableToProcessCard });
					// Emptying CardData here also triggers AbortSwipeOnManualEntry, which prepares
					// the devices for another try.
					CardEntryModel.CardData = string.Empty;
					CardEntryModel.CardName = string.Empty;
					CardEntryModel.ExpirationDate = string.Empty;
				}
			} else {
				// Not a swipe, so the trimmed, normalized text becomes the typed card number.
				CardEntryModel.CardNumber = CardEntryModel.CardData;
			}
		}

		private void UpdateCardType(Messaging.Messages.UpdateCardType message) {
			var stream = new MemoryStream();
			switch (message.CardType) {
				case "AX": Strings.Amex77x49.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp); break;
				case "VS": Strings.visa77x49.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp); break;
				case "CU": Strings.unionpay77x49.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp); break;
				case "DC": Strings.discover77x49.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp); break;
				case "IT": break;
				case "IS": break;
				case "JC": Strings.jcb77x49.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp); break;
				case "MC": Strings.mastercard77x49.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp); break;
				// XX keeps the current image; IT, IS and unknown codes fall through with an
				// empty stream and clear the image.
				case "XX": return;
			}

			if (stream.Length == 0) {
				CardEntryModel.CardTypeImage = null;
				return;
			}

			// OnLoad reads the whole stream during EndInit, and Freeze makes the image read-only
			// so it can be used across threads.
			var imageSource = new BitmapImage();
			imageSource.BeginInit();
			stream.Seek(0, SeekOrigin.Begin);
			imageSource.StreamSource = stream;
			imageSource.CacheOption = BitmapCacheOption.OnLoad;
			imageSource.EndInit();
			imageSource.Freeze();

			CardEntryModel.CardTypeImage = imageSource;
		}

		/// <summary>
		/// Swiped entry locks the name and hides expiration and CVV; last four shows only for
		/// swipes when both config and features allow it.
		/// </summary>
		protected void SetupForEntryType(bool isSwipe) {
			CardEntryModel.IsSwipe = isSwipe;
			CardEntryModel.ShowAddress = isSwipe ? _features.ShowSwipeAddressFields : _features.ShowManualAddressFields;
			CardEntryModel.ShowZip = isSwipe ? _features.ShowSwipeAddressFields : _features.ShowManualAddressFields;
			CardEntryModel.ShowLastFour = isSwipe && EasyIntegrator.ConfigFields.PromptLast4Digits && _features.AllowLastFour;
			CardEntryModel.CanEditCardName = !isSwipe;
			CardEntryModel.ShowExpirationDate = !isSwipe && _features.UseExpirationDate;
			CardEntryModel.ShowCvvCode = !isSwipe && _features.UseCvvCode;
		}

		public override void Dispose() {
			CardEntryModel.PropertyChanged -= CardEntryModel_OnPropertyChanged;
			// For an MT30, waits 500 ms before and 1500 ms after sending SoftwareCancel, blocking
			// the thread; UnRegister then drops every subscription of this object.
			bool mt30 = _selectedPinpad.ToUpper().Contains("MT30");
			if (mt30) Thread.Sleep(500);
			Messaging.MessageBus.Send(new Messaging.Messages.SoftwareCancel());
			if (mt30) Thread.Sleep(1500);
			Messaging.MessageBus.UnRegister(this);
		}

		/// <summary>
		/// Blocks for 2 seconds after showing the message, then prepares the devices and marks the
		/// pinpad online so the next manual edit aborts again.
		/// </summary>
		private void HandleIncompleteSwipe(Messaging.Messages.IncompleteSwipe swipeInfo) {
			Messaging.MessageBus.Send(new Messaging.Messages.UpdateProgressLabel() { Text = "Incomplete swipe data, please try again." });
			Thread.Sleep(2000);
			EasyIntegrator.PrepareDevices();
			_pinpadOffline = false;
		}

		/// <summary>
		/// Drops only the swipe listener; other subscriptions stay until Dispose.
		/// </summary>
		private void Cancel() {
			Messaging.MessageBus.UnRegister<Messaging.Messages.SwipeReceived>(this);
		}
	}
}
