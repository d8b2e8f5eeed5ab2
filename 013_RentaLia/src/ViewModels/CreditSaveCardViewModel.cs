/*
 * A screen that takes card details and saves the card as a stored payment method, using a small
 * step machine of Initializing, GetCard and Processing. The constructor subscribes to Shutdown and
 * ClickProcess bus messages and dispatches the move to GetCard, which sets up the entry form and
 * its commands. TryProcessing validates the swiped or keyed input and shows an alert if it fails.
 * Otherwise it switches to Processing and runs the save on a background task, either through
 * Emergepay or through the customer saveCard call, depending on config. A true result closes the
 * screen. Anything else clears the transaction fields and returns to GetCard for another try.
 * Dispose removes the bus subscriptions.
 */
namespace RentaLia.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Web.Services.Protocols;
	using System.Linq;
	using GalaSoft.MvvmLight.Command;
	using Messaging;
	using Messaging.Messages;
	using ZalraVex.Interface;
	using ZalraVex.Interface.UsaEpay;
	using RentaLia.Interfaces;
	using RentaLia.Interfaces.Models;
	using RentaLia.ViewModels.Abstract;

	public class CreditSaveCardViewModel : CardScreenBaseViewModel, ICreditSaveCardViewModel
	{
		/// <summary>
		/// _currentStep starts at Initializing, the enum's default value, so the first
		/// ChangeStep(GetCard) is never skipped as a repeat.
		/// </summary>
		private enum Step
		{
			Initializing,
			GetCard,
			Processing
		}

		private Step _currentStep;

		private CardEntryModel _cardEntryModel;

		public CardEntryModel CardEntryModel
		{
			get => _cardEntryModel;
			set
			{
				if (Equals(_cardEntryModel, value))
					return;
				_cardEntryModel = value;
				OnPropertyChanged(nameof(CardEntryModel));
			}
		}

		public CreditSaveCardViewModel(IEasyIntegrator easyIntegrator, CardEntryModel cardEntryModel, TransactionModel transactionModel) : base(easyIntegrator, transactionModel, System.Windows.Threading.Dispatcher.CurrentDispatcher)
		{
			CardEntryModel = cardEntryModel;
			// Both subscriptions are keyed on this instance, and Dispose removes them with
			// MessageBus.UnRegister(this).
			MessageBus.Receive<Shutdown>(this, message => { SafeClose(); });
			MessageBus.Receive<ClickProcess>(this, message => TryProcessing());
			Dispatch(() =>
			{
				// dispatch is false because this already runs inside a dispatched action, so the
				// setup runs at once instead of being queued a second time.
				ChangeStep(Step.GetCard, false);
				TryActivateWindow();
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		public override void Dispose()
		{
			base.Dispose();
			MessageBus.UnRegister(this);
		}

		private void ChangeStep(Step step, bool dispatch = true)
		{
			// A request for the step that is already current returns before any setup, so
			// SetupGetCard or SetupProcessingScreen is not run twice in a row.
			if (step == _currentStep) return;
			_currentStep = step;
			// A no-op default, so Initializing, or any step without a case, does nothing.
			var nextStep = new Action(() => { });
			switch (step)
			{
				case Step.GetCard:
					nextStep = SetupGetCard;
					break;
				case Step.Processing:
					nextStep = SetupProcessingScreen;
					break;
			}
			if (dispatch)
				Dispatch(nextStep, System.Windows.Threading.DispatcherPriority.Normal);
			else
				nextStep();
		}

		private void SetupGetCard()
		{
			// Re-entering GetCard, including after a failed save, reinitializes the card model
			// before the form and commands are rebuilt.
			CardEntryModel.Reinitialize(EasyIntegrator);
			MessageBus.Send(new UpdateProgressLabel() { Text = "Waiting For Input" });
			InputControl = IOC.Kernel.Container.GetInstance<ICardEntryView>();
			ProcessCommand = new RelayCommand(TryProcessing, false);
			CancelCommand = new RelayCommand(Cancel, false);

			CloseCommand = null;
			AcceptCommand = null;
			RedoCommand = null;
			// Clearing before adding means only one "Clear" entry exists, even when GetCard is set
			// up again after a failure.
			SubRegressCommands.Clear();
			SubRegressCommands.Add("Clear", new RelayCommand(() => MessageBus.Send(new ClearForm()), false));

			ShowVirtualKeyboard = true;
			CanEditOnInputControl = true;
		}

		private void SetupProcessingScreen()
		{
			ProcessCommand = null;
			CancelCommand = null;

			CanEditOnInputControl = false;
			ShowVirtualKeyboard = false;
		}

		private void SafeClose()
		{
			TryCloseScreen();
		}

		private void Cancel()
		{
			SafeClose();
		}

		protected override void TryProcessing()
		{
			// Swiped input is checked only for manual-entry data, while keyed input is checked
			// field by field. An empty string means the input is valid.
			string validationMessage = CardEntryModel.IsSwipe
				? ValidateSwipeFields()
				: ValidateManualFields();

			if (!string.IsNullOrEmpty(validationMessage))
			{
				MessageBus.Send(new ShowAlertMessage() { Message = validationMessage });
				return;
			}
			ChangeStep(Step.Processing);
			Dispatch(() =>
			{
				// UseEmergepayForManualTransactions picks the save path. Both paths return true
				// only on success.
				Task<bool> processingTask = EasyIntegrator.ConfigFields.UseEmergepayForManualTransactions
					? InBackground(SaveCardInformationOnEmergepay)
					: InBackground(SaveCardInformation);

				// The continuation treats an exception inside the save the same as a false
				// result.
				processingTask.ContinueWith(task =>
				{
					// Only a task that ran to completion and returned true closes the screen. A
					// false result, a fault or a cancellation all go to StopProcessing.
					if (task.Status == TaskStatus.RanToCompletion && task.Result)
					{
						SafeClose();
					}
					else
					{
						StopProcessing();
					}
				});
			}, System.Windows.Threading.DispatcherPriority.Loaded);
		}
		
		/// <summary>
		/// Sets IgnoreDevice, parses the card data with processSwipe, then calls preAuth with the
		/// entered details on the dispatcher. If preAuth fails, it shows the processor's result
		/// message and reports false. If preAuth passes and CheckAvs is off, it reports true.
		/// Otherwise the result is the user's answer in the CVV response dialog. The callback is
		/// called exactly once with the result.
		/// </summary>
		private void AuthValidation(Action<bool> callback)
		{
			MessageBus.Send(new UpdateProgressLabel() { Text = "Authorizing card", IsWaitingMessage = true });
			Dispatch(() => {
				bool result = false;
				EasyIntegrator.IgnoreDevice = true;
				EasyIntegrator.TransFields.processSwipe(CardEntryModel.CardData);

				bool preAuthorized = EasyIntegrator.Customer.preAuth(EasyIntegrator.TransFields.acct, CardEntryModel.ExpirationDate, CardEntryModel.Address, CardEntryModel.ZipCode, CardEntryModel.CvvCode, CardEntryModel.CardName);
				if (preAuthorized)
				{
					bool avsAccepted = !CardEntryModel.CheckAvs;
					if (!avsAccepted)
					{
						// show dialog
						var showCvvResponse = new Thread(() =>
						{
							using (SimpleInjector.Lifestyles.ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
							{
								var dialog = IOC.Kernel.Container.GetInstance<IBritetecDialog>();
								dialog.SetViewModel<ICvvResponseDialogViewModel>();
								avsAccepted = dialog.ShowDialog() ?? false;
							}
						});
						// WPF windows need an STA thread. Join blocks the dispatcher thread until
						// the dialog closes, and a null ShowDialog result counts as a decline.
						showCvvResponse.SetApartmentState(ApartmentState.STA);
						showCvvResponse.Start();
						showCvvResponse.Join();
					}

					result = avsAccepted;
				}
				else
				{
					MessageBus.Send(new ShowAlertMessage() { Message = EasyIntegrator.ResultsFields.ResultMessage });
					MessageBus.Send(new UpdateProgressLabel() { Text = "Unable to Authorize card..."});
				}
				
				callback(result);
			}, System.Windows.Threading.DispatcherPriority.Loaded);
		}
		
		/// <summary>
		/// Copies the entered card, expiry, billing and CVV fields into TransFields and sets
		/// TransType to "CreditSaveCard". The result is whatever ProcessItOnEmergePay returns.
		/// </summary>
		protected bool SaveCardInformationOnEmergepay() {
			MessageBus.Send(new UpdateProgressLabel() { Text = "Saving payment method", IsWaitingMessage = true });
			
			EasyIntegrator.TransFields.AccountData = CardEntryModel.CardData;
			EasyIntegrator.TransFields.AccountExpirationDate = CardEntryModel.ExpirationDate;
			EasyIntegrator.TransFields.BillingStreetAddress = CardEntryModel.Address;
			EasyIntegrator.TransFields.BillingName = CardEntryModel.CardName;
			EasyIntegrator.TransFields.BillingZip = CardEntryModel.ZipCode;
			EasyIntegrator.TransFields.CVVNumber = CardEntryModel.CvvCode;
			EasyIntegrator.TransFields.TransType = "CreditSaveCard";

			return EasyIntegrator.ProcessItOnEmergePay();
		}
		
		private bool SaveCardInformation() {
			bool result = false;

			MessageBus.Send(new UpdateProgressLabel() { Text = "Saving payment method", IsWaitingMessage = true });

			try
			{
				// Every later use of token goes through ?., so a null token gives a null CardRef,
				// ResultStatus false and the message "Failed" instead of an exception.
				CreditCardToken token = EasyIntegrator.Customer.saveCard(CardEntryModel.ExpirationDate, CardEntryModel.CardNumber, CardEntryModel.CvvCode, CardEntryModel.ZipCode, CardEntryModel.Address);

				IResultsFields resultFields = EasyIntegrator.ResultsFields;
				resultFields.UniqueTransID = token?.CardRef;
				resultFields.AccountCardType = CardTypeParser.ParseUsaEpayCardType(token?.CardType);
				resultFields.AccountExpiryDate = CardEntryModel.ExpirationDate;
				resultFields.BillingName = CardEntryModel.CardName;
				resultFields.safeMaskedAccount = StaticMethods.MaskAndTruncate(token?.CardNumber);

				resultFields.ResultStatus = !string.IsNullOrEmpty(token?.CardRef);
				resultFields.ResultMessage = resultFields.ResultStatus ? "Success" : "Failed";
				resultFields.AccountEntryMethod = "Keyed";
				MessageBus.Send(new UpdateProgressLabel() { Text = "Finished" });

				result = resultFields.ResultStatus;
			}
			catch (SoapHeaderException ex)
			{
				EasyIntegrator.ResultsFields.setException(ex);
			}

			return result;
		}

		private void StopProcessing()
		{
			// Clearing TransFields also wipes TransType, so it is set back to "CreditSaveCard"
			// before the form returns for the next attempt.
			EasyIntegrator.TransFields.Clear();
			EasyIntegrator.TransFields.TransType = "CreditSaveCard";
			ChangeStep(Step.GetCard);
			TryActivateWindow();
			CardEntryModel.CardNumberFocus = true;
		}

		private string ValidateSwipeFields()
		{
			string validationMessage = string.Empty;
			// Swiped data that Swipe.isManualEntry flags is rejected, so keyed numbers must go
			// through the manual fields.
			if (Swipe.isManualEntry(CardEntryModel.CardData))
			{
				validationMessage = "Please Use Manual Entry Controls to Manually Enter Cards.";
			}
			return validationMessage;
		}

		/// <summary>
		/// Format errors take priority over missing fields, so only one kind of message is returned
		/// at a time. For example, a missing CVV and zip gives "CVV, Zipcode are Required", and a
		/// missing CVV alone gives "CVV is Required". A card of "12a4" with no CVV gives only
		/// "Invalid Card Number.". The CVV, name, address and zip checks apply only when the
		/// matching config flag is set.
		/// </summary>
		private string ValidateManualFields()
		{
			List<string> formatErrors = new List<string>();
			List<string> missingFields = new List<string>();

			var card = CardEntryModel.CardData;
			if (string.IsNullOrWhiteSpace(card))
			{
				missingFields.Add("Card Number");
			}
			else if (!card.IsNumeric())
			{
				formatErrors.Add("Invalid Card Number.");
			}
			var date = CardEntryModel.ExpirationDate;
			if (string.IsNullOrWhiteSpace(date))
			{
				missingFields.Add("Expiration Date");
			}
			else if (!date.ValidateExpDate())
			{
				formatErrors.Add("Please enter a valid date format: MMYY");
			}
			if (EasyIntegrator.ConfigFields.CvvRequired && string.IsNullOrWhiteSpace(CardEntryModel.CvvCode))
			{
				missingFields.Add("CVV");
			}
			if (EasyIntegrator.ConfigFields.BillingNameRequired && string.IsNullOrWhiteSpace(CardEntryModel.CardName))
			{
				missingFields.Add("Billing Name");
			}
			if (EasyIntegrator.ConfigFields.AddressRequired && string.IsNullOrWhiteSpace(CardEntryModel.Address))
			{
				missingFields.Add("Billing Address");
			}
			if (EasyIntegrator.ConfigFields.ZipcodeRequired && string.IsNullOrWhiteSpace(CardEntryModel.ZipCode))
			{
				missingFields.Add("Zipcode");
			}
			string validationMessage = string.Empty;
			if (formatErrors.Any())
			{
				validationMessage = $"{string.Join(", ", formatErrors)}".Trim();
			}
			else
			{
				var errorMessage = missingFields.Count > 1 ? " are Required" : " is Required";
				var errorFields = string.Join(", ", missingFields);
				validationMessage = $"{(missingFields.Any() ? (errorFields + errorMessage) : string.Empty)}".Trim();
			}
			return validationMessage;
		}
	}
}
