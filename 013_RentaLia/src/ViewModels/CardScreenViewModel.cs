/*
 * Runs a card-payment screen as a step machine, moving from card input through optional
 * partial-amount entry, background processing, signature capture or device signature verification,
 * and finally a results screen or closing. The constructor sets up the first step and subscribes
 * to bus messages, and those handlers, the UI commands and background task continuations all move
 * the screen through ChangeStep or through direct signature setups. Each setup method rebuilds the
 * visible commands, the input control and the keyboard state for its step. Card data flows from
 * CardEntryModel and TaxModel into EasyIntegrator.TransFields, is processed off the UI thread by
 * Process, and its outcome is read back from EasyIntegrator.ResultsFields. The
 * _shouldRedoSignature flag is shared between the message handlers and the signature setups.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.Native;
using RentaLia.ViewModels.Abstract;
using GalaSoft.MvvmLight.Command;
using IOC;
using Messaging;
using Messaging.Messages;

#endregion

namespace RentaLia.ViewModels
{
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class CardScreenViewModel : CardScreenBaseViewModel, ICardScreenViewModel
    {
            /// <summary>
            /// Set by a RedoSignature message or when a captured signature fails IsValidSignature.
            /// The next signature setup consumes it and resets it to false, hiding Accept and
            /// focusing Redo so the signature has to be redone.
            /// </summary>
            private bool _shouldRedoSignature = false;

        /// <summary>
        /// The member order matters because HandleSignatureCaptured tests CurrentStep &lt;
        /// Signature. A capture is acted on only from Initializing through GetSignature, and it is
        /// ignored once the screen is in Signature or Results.
        /// </summary>
        protected enum Step
        {
            Initializing,
            CardInput,
            PartialAmount,
            Processing,
            GetSignature,
            Signature,
            Results
        }

        /// <summary>
        /// This field starts at its default, Initializing, the first member. That is why the
        /// constructor's ChangeStep(CardInput) counts as a change and runs its setup.
        /// </summary>
        protected Step CurrentStep;

        private CardEntryModel _cardEntryModel;

        /// <summary>
        /// This setter and the other model setters below raise change notification only when Equals
        /// reports a different value. Assigning the same instance again therefore does not refresh
        /// any bindings.
        /// </summary>
        public CardEntryModel CardEntryModel
        {
            get => _cardEntryModel;
            set
            {
                if (Equals(_cardEntryModel, value)) return;
                _cardEntryModel = value;
                RaisePropertyChanged(nameof(CardEntryModel));
            }
        }

        private Level2TaxModel _taxModel;

        public Level2TaxModel TaxModel
        {
            get => _taxModel;
            set
            {
                if (Equals(_taxModel, value)) return;
                _taxModel = value;
                RaisePropertyChanged(nameof(TaxModel));
            }
        }

        private ResultsModel _resultsModel;

        public ResultsModel ResultsModel
        {
            get => _resultsModel;
            set
            {
                if (Equals(_resultsModel, value)) return;
                _resultsModel = value;
                RaisePropertyChanged(nameof(ResultsModel));
            }
        }

        private AmountModel _amountModel;

        public AmountModel AmountModel
        {
            get => _amountModel;
            set
            {
                if (Equals(_amountModel, value)) return;
                _amountModel = value;
                RaisePropertyChanged(nameof(AmountModel));
            }
        }

        private SignatureModel _signatureModel;

        public SignatureModel SignatureModel
        {
            get => _signatureModel;
            set
            {
                if (Equals(_signatureModel, value)) return;
                _signatureModel = value;
                RaisePropertyChanged(nameof(SignatureModel));
            }
        }

        private bool _showingResults;

        /// <summary>
        /// In the shown code this is set true only by SetupForResults, and set false only in the
        /// constructor.
        /// </summary>
        public bool ShowingResults
        {
            get => _showingResults;
            private set
            {
                if (_showingResults == value) return;
                _showingResults = value;
                RaisePropertyChanged(nameof(ShowingResults));
            }
        }

        /// <summary>
        /// Read once, at construction. AllowLastFour gates the last-four-digits prompt in both
        /// CheckRequiredSwipeFields and ValidateSwipe.
        /// </summary>
        private readonly TransFeatures _features;

        /// <summary>
        /// Order matters here: the models are assigned first, then the CardInput setup runs and
        /// then the message handlers are subscribed. The dispatcher passed to the base is the
        /// dispatcher of the constructing thread.
        /// </summary>
        public CardScreenViewModel(IEasyIntegrator easyIntegrator, CardEntryModel cardEntryModel,
            Level2TaxModel taxModel,
            ResultsModel resultsModel, AmountModel amountModel, SignatureModel signatureModel,
            TransactionModel transactionModel)
            : base(easyIntegrator, transactionModel, Dispatcher.CurrentDispatcher)
        {
            CardEntryModel = cardEntryModel;
            TaxModel = taxModel;
            ResultsModel = resultsModel;
            AmountModel = amountModel;
            SignatureModel = signatureModel;
            ShowingResults = false;

            // Queried once here, so later changes to the transaction type do not alter _features.
            _features = easyIntegrator.GetFeaturesForTransactionType();

            CancelText = "CANCEL";
            RedoText = "REDO";
            WindowClosingCommand = new RelayCommand(OnWindowClosing, false);
            // dispatch is false so that the card-entry view and its commands exist before the
            // constructor returns, instead of waiting on the dispatcher queue.
            ChangeStep(Step.CardInput, false);
            // An external cancel takes the same route as the Cancel button after a failed attempt.
            // It sends no SoftwareCancel message and ends on the Results step.
            MessageBus.Receive<CancelTransaction>(this, delegate { Cancel(); });
            MessageBus.Receive<SignatureStarted>(this, HandleSignatureStarted);
            MessageBus.Receive<SignatureAcceptance>(this, HandleSignatureAcceptance);
            MessageBus.Receive<SignatureCaptured>(this, HandleSignatureCaptured);
            MessageBus.Receive<Shutdown>(this, HandleShutdown);
            // DisplayCancel restores a Cancel command that runs SoftwareCancel, and HideCancel
            // clears it again, for example while SetupForProcessing has removed it.
            MessageBus.Receive<DisplayCancel>(this, delegate
                { CancelCommand = new RelayCommand(() => SoftwareCancel(), false); });
            MessageBus.Receive<HideCancel>(this, delegate { CancelCommand = null; });
            MessageBus.Receive<UpdateCancelText>(this, m => CancelText = m.CancelText);
            // A ClickProcess message behaves exactly like pressing Process, including the
            // validation and the clearing of commands.
            MessageBus.Receive<ClickProcess>(this, delegate { TryProcessing(); });
            // The alert is re-sent from inside Dispatch, so a sender on a background thread gets
            // its ShowAlertMessage raised on the UI dispatcher.
            MessageBus.Receive<PopAlertOnUiThread>(this, message =>
            {
                Dispatch(() =>
                {
                    MessageBus.Send(new ShowAlertMessage() {Message = message.Message});
                });
            });
            // Only records the request. It takes effect when the next signature setup runs, not
            // immediately.
            MessageBus.Receive<RedoSignature>(this, delegate { _shouldRedoSignature = true; });
            TryActivateWindow();
        }

        /// <summary>
        /// Runs when the window closes. It alerts only when AskManualImprint returns true, and it
        /// never blocks the close itself.
        /// </summary>
        private void OnWindowClosing()
        {
            if (EasyIntegrator.AskManualImprint())
            {
                MessageBus.Send(new ShowAlertMessage()
                    {Message = "Please make a manual imprint of the card for chargeback protection."});
            }
        }

        /// <summary>
        /// A request for the current step does nothing, so repeated messages such as
        /// SignatureStarted do not rebuild the screen. CurrentStep is set before the setup runs.
        /// With dispatch true, the setup is queued on the UI dispatcher because callers include
        /// background continuations and message handlers. Only Initializing has no setup and runs
        /// the empty action.
        /// </summary>
        protected void ChangeStep(Step newStep, bool dispatch = true)
        {
            if (newStep != CurrentStep)
            {
                CurrentStep = newStep;
                var action = new Action(() =>
                {
                });

                switch (newStep)
                {
                    case Step.CardInput:
                        action = SetupForCardInput;
                        break;
                    case Step.Results:
                        action = SetupForResults;
                        break;
                    case Step.Signature:
                        action = SetupForSignature;
                        break;
                    case Step.GetSignature:
                        action = SetupGetSignature;
                        break;
                    case Step.Processing:
                        action = SetupForProcessing;
                        break;
                    case Step.PartialAmount:
                        action = SetupForPartialAmount;
                        break;
                }

                if (dispatch)
                {
                    Dispatch(action, DispatcherPriority.Normal);
                }
                else
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Rebuilds the full command set for card entry. Close, Redo and Accept are cleared because
        /// earlier steps may have set them. SubRegressCommands is emptied and then gets a single
        /// Clear entry that broadcasts ClearForm.
        /// </summary>
        protected void SetupForCardInput()
        {
            SetControlToCardEntryView();
            CanEditOnInputControl = true;
            SummaryControl = Kernel.Container.GetInstance<ISaleSummaryView>();
            MessageBus.Send(new UpdateProgressLabel() {Text = "Swipe Card"});
            CancelCommand = new RelayCommand(SoftwareCancel, false);
            ProcessCommand = new RelayCommand(TryProcessing, false);
            SubRegressCommands.Clear();
            SubRegressCommands.Add("Clear",
                new RelayCommand(() => MessageBus.Send(new ClearForm()), false));
            CloseCommand = null;
            RedoCommand = null;
            AcceptCommand = null;
            ShowVirtualKeyboard = true;
        }

        /// <summary>
        /// SetupForCardInput calls this first. A derived class can override it to supply a
        /// different entry view while keeping the rest of that setup.
        /// </summary>
        protected virtual void SetControlToCardEntryView()
        {
            InputControl = Kernel.Container.GetInstance<ICardEntryView>();
        }

        /// <summary>
        /// Locks the input and removes both Process and Cancel, so the transaction cannot be
        /// submitted again while Process runs in the background. A DisplayCancel message can put
        /// Cancel back.
        /// </summary>
        protected virtual void SetupForProcessing()
        {
            CanEditOnInputControl = false;
            CancelCommand = null;
            ProcessCommand = null;
            ShowVirtualKeyboard = false;
            SubRegressCommands.Clear();
        }

        /// <summary>
        /// Sets up the review of a captured signature when ChangeStep(Signature) runs. Here Accept,
        /// Redo and Cancel are wired to the local handlers, not to the device.
        /// </summary>
        private void SetupForSignature()
        {
            ProcessCommand = null;
            CloseCommand = null;
            CancelCommand = new RelayCommand(SoftwareCancel, false);
            AcceptCommand = new RelayCommand(AcceptSignature, false);
            RedoCommand = new RelayCommand(RedoSignature, false);
            SubRegressCommands.Clear();
            InputControl = Kernel.Container.GetInstance<ISignatureView>();
            CanEditOnInputControl = true;

            // When a redo is pending, Accept is hidden and Redo takes the focus. The flag is reset
            // here, so it applies to one setup only.
            if (_shouldRedoSignature)
            {
                AcceptButtonVisibilityFlag = false;
                AcceptButtonFocus = false;
                RedoButtonFocus = true;
                _shouldRedoSignature = false;
            }
            else
            {
                AcceptButtonVisibilityFlag = true;
                RedoButtonFocus = false;
                AcceptButtonFocus = true;
            }

            ShowVirtualKeyboard = false;
            TryActivateWindow();
        }
        /// <summary>
        /// Sets up signature verification when the device sent a verification request. It is called
        /// directly through Dispatch, not through ChangeStep, so CurrentStep stays as it was and
        /// later captures are still handled. Each command passes the request on to the IClover
        /// device, and the Redo label becomes REJECT.
        /// </summary>
        private void SetupForSignature(object verifySignatureRequest)
        {
            ProcessCommand = null;
            CloseCommand = null;
            CancelCommand = new RelayCommand(() => SoftwareCancel(verifySignatureRequest), false);
            RedoText = "REJECT";
            AcceptCommand = new RelayCommand(() => AcceptSignature(verifySignatureRequest), false);
            RedoCommand = new RelayCommand(() => RedoSignature(verifySignatureRequest), false);
            SubRegressCommands.Clear();
            InputControl = Kernel.Container.GetInstance<ISignatureView>();
            CanEditOnInputControl = true;
            
            if (_shouldRedoSignature)
            {
                AcceptButtonVisibilityFlag = false;
                AcceptButtonFocus = false;
                RedoButtonFocus = true;
                _shouldRedoSignature = false;
            }
            else
            {
                AcceptButtonVisibilityFlag = true;
                RedoButtonFocus = false;
                AcceptButtonFocus = true;
            }
            
            ShowVirtualKeyboard = false;
            TryActivateWindow();
        }

        /// <summary>
        /// Shows the signature view while the device is still waiting for a signature. Cancel is
        /// the only command available, because there is nothing yet to accept or redo.
        /// </summary>
        private void SetupGetSignature()
        {
            ProcessCommand = null;
            CloseCommand = null;
            CancelCommand = new RelayCommand(SoftwareCancel, false);
            RedoCommand = null;
            AcceptCommand = null;
            SubRegressCommands.Clear();
            CanEditOnInputControl = true;
            InputControl = Kernel.Container.GetInstance<ISignatureView>();
            ShowVirtualKeyboard = false;
        }

        /// <summary>
        /// Shows the results screen when DisplayResultScreen is on, or when the result failed and
        /// DisplayResultScreenOnError is on; otherwise the screen closes at once. Example: with
        /// DisplayResultScreen false and DisplayResultScreenOnError true, a failed ResultStatus
        /// shows the screen, and a successful one closes it.
        /// </summary>
        private void SetupForResults()
        {
            ShowingResults = true;

            if (EasyIntegrator.ConfigFields.DisplayResultScreen ||
                (!EasyIntegrator.ResultsFields.ResultStatus && EasyIntegrator.ConfigFields.DisplayResultScreenOnError))
            {
                AcceptButtonVisibilityFlag = false;
                ProcessCommand = null;
                CloseCommand = new RelayCommand(Close);
                CancelCommand = null;
                RedoCommand = null;
                AcceptCommand = null;
                CanEditOnInputControl = true;
                SubRegressCommands.Clear();
                ShowVirtualKeyboard = false;
                MessageBus.Send(new UpdateProgressLabel() {Text = Strings.Complete});
                InputControl = Kernel.Container.GetInstance<IResultsView>();
                StartResultsScreenTimer();
                SummaryControl = null;
                // Runs after the results view is in place and SummaryControl is cleared, so the
                // results model is filled for the view that is now showing.
                MapResultsFieldsToScreen();
                CloseButtonFocus = true;
            }
            else
            {
                TryCloseScreen();
            }
        }

        /// <summary>
        /// Copies the processed amount back into TransFields.AmountTotal and into the displayed
        /// amount, so the total follows what was actually processed. TransactionSuccessful is
        /// overwritten with ResultStatus, which replaces the value that ProcessingComplete or
        /// Cancel set earlier.
        /// </summary>
        protected virtual void MapResultsFieldsToScreen()
        {
            IResultsFields fields = EasyIntegrator.ResultsFields;
            ResultsModel.Initialize(EasyIntegrator);
            AmountModel.Amount = fields.AmountProcessed.FormatAsAmount();
            EasyIntegrator.TransFields.AmountTotal = fields.AmountProcessed;
            TransactionModel.TransactionSuccessful = fields.ResultStatus;
        }

        /// <summary>
        /// Logs the cancel and broadcasts SoftwareCancel. For an IPax device it then blocks the
        /// calling thread for two seconds and blanks ResultMessage. Cancel then sees that blank
        /// message and, if ResultStatus is false, puts Strings.Cancelled in its place.
        /// </summary>
        private void SoftwareCancel()
        {
            MessageBus.Send(new LogMessage() {Text = "------ SOFTWARE CANCEL ------"});
            MessageBus.Send(new SoftwareCancel());
            if (EasyIntegrator.TheDevice is IPax)
            {
                Thread.Sleep(2000);
                EasyIntegrator.ResultsFields.ResultMessage = "";
            }

            Cancel();
        }
        
        /// <summary>
        /// Used only by the verification setup, which is dispatched only when the device name
        /// matched the checked value. It skips the signature on the device, accepting the request
        /// with SkipSignature set, and it does not go through Cancel or change the step.
        /// </summary>
        private void SoftwareCancel(object verifySignatureRequest)
        {
            MessageBus.Send(new LogMessage() {Text = "------ SKIPPING SIGNATURE ------"});
            ((IClover)EasyIntegrator.TheDevice).SkipSignature = true;
            ((IClover)EasyIntegrator.TheDevice).AcceptSignature(verifySignatureRequest);
        }

        /// <summary>
        /// An approved result is left untouched: when ResultStatus is true, neither
        /// TransactionSuccessful nor the message changes. Otherwise the transaction is marked
        /// failed and keeps any existing non-blank message, or gets Strings.Cancelled. The Results
        /// step is reached through a dispatched ChangeStep in every case.
        /// </summary>
        private void Cancel()
        {
            MessageBus.Send(new SignatureAcceptance() {Accepted = false});
            if (!EasyIntegrator.ResultsFields.ResultStatus)
            {
                TransactionModel.TransactionSuccessful = false;
                EasyIntegrator.ResultsFields.ResultMessage =
                    (string.IsNullOrWhiteSpace(EasyIntegrator.ResultsFields.ResultMessage)
                        ? Strings.Cancelled
                        : EasyIntegrator.ResultsFields.ResultMessage);
            }

            ChangeStep(Step.Results);
        }

        /// <summary>
        /// Also reached through ChangeStep(PartialAmount). It relabels the amount and tax models
        /// and restores Process and Cancel, but it keeps the current input control.
        /// </summary>
        public void SetupForPartialAmount()
        {
            AmountModel.ShowSubAmount = true;
            AmountModel.ShowAmount = true;
            TaxModel.ShowLevel2 = true;
            TaxModel.ShowLevel2Advanced = false;
            TaxModel.TaxLabel = "Total Amount Requested";
            AmountModel.SubAmountLabel = "Available Balance";
            AmountModel.AmountLabel = "TENDER AMOUNT";
            ProcessCommand = new RelayCommand(TryProcessing, false);
            CancelCommand = new RelayCommand(() => SoftwareCancel(), false);
        }

        /// <summary>
        /// Process and Cancel are cleared before validation so that repeated clicks do nothing
        /// while this runs. Card data entered by swipe and card data typed in take separate setup
        /// paths.
        /// </summary>
        protected override void TryProcessing()
        {
            ProcessCommand = null;
            CancelCommand = null;
            ForceRunDispatcher();
            var success = CardEntryModel.IsSwipe ? SetupSwipeProcessing() : SetupManualProcessing();

            if (success)
            {
                ChangeStep(Step.Processing);
            }
            else
            {
                // On a validation failure the commands come back, but Cancel now runs Cancel
                // directly, which sends no SoftwareCancel message.
                ProcessCommand = new RelayCommand(TryProcessing, false);
                CancelCommand = new RelayCommand(Cancel, false);
            }
        }

        /// <summary>
        /// Works on the typed card number: it is validated, passed to ParseSwipe, copied with the
        /// billing fields into TransFields, and then processed in the background. Returns true once
        /// the task has started, not when it succeeds.
        /// </summary>
        protected virtual bool SetupManualProcessing()
        {
            bool success = false;

            if (ValidateCardEntry())
            {
                ITransFields fields = EasyIntegrator.TransFields;
                EasyIntegrator.ParseSwipe(CardEntryModel.CardData);
                fields.AccountData = CardEntryModel.CardData;
                fields.BillingName = CardEntryModel.CardName;
                fields.AccountExpirationDate = CardEntryModel.ExpirationDate;
                fields.BillingStreetAddress = CardEntryModel.Address;
                fields.BillingZip = CardEntryModel.ZipCode;
                fields.CVVNumber = CardEntryModel.CvvCode;
                EasyIntegrator.Swipe = CardEntryModel.CardData;
                MessageBus.Send(new UpdateProgressLabel()
                    {Text = "Processing", IsWaitingMessage = true});
                Task<bool> task = this.InBackground(Process);
                // The result counts as success only if the task ran to completion and returned
                // true. A faulted or cancelled task reaches ProcessingComplete(false).
                task.ContinueWith(delegate(Task<bool> t) { ProcessingComplete(t.Status == TaskStatus.RanToCompletion && t.Result); });
                success = true;
            }

            return success;
        }
        
        /// <summary>
        /// Returns false with an alert when nothing was swiped, and false when a required field is
        /// missing. When ValidateSwipe fails it shows a progress label and returns false. Otherwise
        /// it copies the Level2 fields and the swipe data and starts Process in the background.
        /// </summary>
        protected virtual bool SetupSwipeProcessing()
        {
            bool success = false;
            var swipe = CardEntryModel.CardData;

            if (string.IsNullOrEmpty(swipe))
            {
                MessageBus.Send(new ShowAlertMessage() {Message = Strings.PleaseSwipeCard});
            }
            else if (CheckRequiredSwipeFields())
            {
                if (!ValidateSwipe(swipe))
                {
                    MessageBus.Send(new UpdateProgressLabel() {Text = Strings.Last4DigitsDoNotMatch});
                }
                else
                {
                    MessageBus.Send(new UpdateProgressLabel()
                        {Text = "Processing", IsWaitingMessage = true});
                    
                    EasyIntegrator.Swipe = swipe;

                    ITransFields fields = EasyIntegrator.TransFields;
                    fields.Level2CustomerCode = TaxModel.CustomerCode;
                    fields.Level2OrderNumber = TaxModel.OrderNumber;
                    fields.AccountData = swipe;

                    decimal output;

                    // TryParse writes 0 on failure, so a tax amount of "abc" or one left blank is
                    // sent as a Level2Tax of 0.
                    decimal.TryParse(TaxModel.TaxAmount, out output);

                    fields.Level2Tax = output;
                    Task<bool> task = this.InBackground(Process);
                    task.ContinueWith(delegate(Task<bool> t) { ProcessingComplete(t.Status == TaskStatus.RanToCompletion && t.Result); });
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// The else-if chain means that only the first failing check reports. The Level2 check
        /// fails only when all three tax fields are blank, and it fails without any alert. Example:
        /// a TaxAmount of "1.50" with no order number or customer code passes.
        /// </summary>
        private bool CheckRequiredSwipeFields()
        {
            bool canProcess = true;

            if (EasyIntegrator.ConfigFields.PromptLast4Digits && string.IsNullOrWhiteSpace(CardEntryModel.LastFour) &&
                     _features.AllowLastFour)
            {
                MessageBus.Send(new ShowAlertMessage() {Message = "Please enter last 4 digits of card."});
                CardEntryModel.LastFourFocus = true;
                canProcess = false;
            }
            else if (EasyIntegrator.ConfigFields.UseLevel2 &&
                     (string.IsNullOrWhiteSpace(TaxModel.TaxAmount) &&
                      string.IsNullOrWhiteSpace(TaxModel.OrderNumber) &&
                      string.IsNullOrWhiteSpace(TaxModel.CustomerCode)))
                canProcess = false;
            else if (CardEntryModel.IsVoiceAuth && string.IsNullOrWhiteSpace(CardEntryModel.AuthCode))
            {
                MessageBus.Send(new UpdateProgressLabel()
                    {Text = "Voice Authorization Code Required"});
                CardEntryModel.VoiceAuthFocus = true;
                canProcess = false;
            }

            return canProcess;
        }

        /// <summary>
        /// Runs on a background thread. A duplicate returns false without processing. The Level2
        /// fields are copied again here, so manual entries also carry them. When IsRapidConnect()
        /// is true, the method returns true without calling ProcessIt.
        /// </summary>
        protected virtual bool Process()
        {
            if (EasyIntegrator.IsDuplicate())
                return false;
            if (CardEntryModel.IsVoiceAuth)
                EasyIntegrator.TransFields.ApprovalNumber = CardEntryModel.AuthCode;
            if (EasyIntegrator.ConfigFields.UseLevel2) {
                EasyIntegrator.TransFields.Level2CustomerCode = TaxModel.CustomerCode;
                EasyIntegrator.TransFields.Level2OrderNumber = TaxModel.OrderNumber;
                decimal output = 0.0m;
                decimal.TryParse(TaxModel.TaxAmount, out output);
                EasyIntegrator.TransFields.Level2Tax = output;
            }
            EasyIntegrator.TransFields.logIt(EasyIntegrator.Log);
            
            if (ShouldUseEmergepay())
            {
                return EasyIntegrator.ProcessItOnEmergePay();
            }
            else
                return EasyIntegrator.ConfigFields.IsRapidConnect() || EasyIntegrator.ProcessIt(EasyIntegrator.TransFields.AccountData, CardEntryModel.AuthCode, CardEntryModel.IsVoiceAuth);
        }

        /// <summary>
        /// Manual-entry data pasted into the swipe field is rejected. The last-four check runs only
        /// when the prompt is on and the feature allows it. That check compares the last four
        /// characters of safeMaskedAccount, for example "1234" from a value ending in 1234, against
        /// LastFour.
        /// </summary>
        protected bool ValidateSwipe(string swipe)
        {
            bool validSwipe = false;

            if (Swipe.isManualEntry(swipe))
            {
                MessageBus.Send(new ShowAlertMessage()
                    {Message = "Please Use Manual Entry Controls to Manually Enter Cards."});
            }
            else if (!EasyIntegrator.ConfigFields.PromptLast4Digits || !_features.AllowLastFour)
            {
                validSwipe = true;
            }
            else
            {
                var maskedAcc = EasyIntegrator.ResultsFields.safeMaskedAccount.Substring(
                    EasyIntegrator.ResultsFields.safeMaskedAccount.Length - 4);

                bool lastFourValid = maskedAcc.Equals(CardEntryModel.LastFour);

                if (!lastFourValid)
                {
                    // A blank LastFour is still marked invalid and gets the focus, but it raises
                    // no alert.
                    if (!string.IsNullOrWhiteSpace(CardEntryModel.LastFour))
                        MessageBus.Send(new ShowAlertMessage()
                            {Message = "Last 4 digits of card do not match."});
                    CardEntryModel.LastFourInvalid = true;
                    TryActivateWindow();
                    CardEntryModel.LastFourFocus = true;
                }
                else
                    CardEntryModel.LastFourInvalid = false;

                if (!EasyIntegrator.ConfigFields.UseLevel2)
                {
                    validSwipe = lastFourValid;
                }
                else
                {
                    // A blank tax amount defaults to "0.00". The pattern accepts digits with at
                    // most one dot, such as "12.50", "7", ".5" or "5.", and rejects "-1" or
                    // "1.2.3".
                    if (string.IsNullOrWhiteSpace(TaxModel.TaxAmount))
                        TaxModel.TaxAmount = "0.00";
                    var regEx = new Regex(@"(^\d*\.?\d*[0-9]+\d*$)|(^[0-9]+\d*\.\d*$)");
                    bool validAmount = regEx.IsMatch(TaxModel.TaxAmount);
                    TaxModel.TaxInvalid = true;
                    validSwipe = validAmount && lastFourValid;
                }
            }

            return validSwipe;
        }

        /// <summary>
        /// Joins format messages with spaces, then appends the empty required fields joined by "
        /// ,". Example: with Card Number and CVV missing and no messages, the result is " Card
        /// Number ,CVV Required", which is not whitespace and therefore invalid. With nothing wrong
        /// the result is " ", which counts as valid.
        /// </summary>
        protected bool ValidateCardEntry()
        {
            var emptyRequiredFields = new List<string>();
            var messages = new List<string>();
            CheckManualCardValidity(messages, emptyRequiredFields);
            var allRequiredFields = string.Join(" ,", emptyRequiredFields);

            var fullMessage =
                $"{string.Join(" ", messages)} {(emptyRequiredFields.Any() ? allRequiredFields + " Required" : string.Empty)}";

            var valid = string.IsNullOrWhiteSpace(fullMessage);

            if (!valid)
                MessageBus.Send(new ShowAlertMessage() {Message = fullMessage});

            return valid;
        }

        /// <summary>
        /// The card number and the expiry date each add either a required-field entry or one format
        /// message, never both. Expiry is checked in order: blank, then not exactly four digits,
        /// then ValidateExpDate. Which of the other fields count as required comes from
        /// ConfigFields.
        /// </summary>
        protected virtual void CheckManualCardValidity(IList<string> messages, IList<string> requiredFields)
        {
            var cardNumber = CardEntryModel.CardData;

            if (string.IsNullOrWhiteSpace(cardNumber))
            {
                requiredFields.Add("Card Number");
            }
            else if (!cardNumber.IsNumeric())
            {
                messages.Add("Invalid Card Number.");
            }

            var date = CardEntryModel.ExpirationDate;

            if (string.IsNullOrWhiteSpace(date))
            {
                requiredFields.Add("Expiration Date");
            }
            else if (!Regex.IsMatch(date, "^[0-9]{4}$"))
            {
                messages.Add("Please enter a valid date format: MMYY");
            }
            else if (!date.ValidateExpDate())
            {
                messages.Add(
                    "Card may be expired or incorrectly entered. Re-enter in MMYY format or use another card.");
            }

            if (EasyIntegrator.ConfigFields.CvvRequired && string.IsNullOrWhiteSpace(CardEntryModel.CvvCode))
            {
                requiredFields.Add("CVV");
            }

            if (EasyIntegrator.ConfigFields.BillingNameRequired && string.IsNullOrWhiteSpace(CardEntryModel.CardName))
            {
                requiredFields.Add("Billing Name");
            }

            if (EasyIntegrator.ConfigFields.AddressRequired && string.IsNullOrWhiteSpace(CardEntryModel.Address))
            {
                requiredFields.Add("Address");
            }

            if (EasyIntegrator.ConfigFields.ZipcodeRequired && string.IsNullOrWhiteSpace(CardEntryModel.ZipCode))
            {
                requiredFields.Add("Zipcode");
            }

            if (CardEntryModel.IsVoiceAuth && string.IsNullOrWhiteSpace(CardEntryModel.AuthCode))
            {
                messages.Add("Voice Authorization Code Required");
                CardEntryModel.VoiceAuthFocus = true;
            }
        }

        /// <summary>
        /// Goes to Results when processing failed, the result was declined, or no signature is
        /// needed. Otherwise it stays on Processing until SignatureStarted or SignatureCaptured
        /// moves the screen on.
        /// </summary>
        protected virtual void ProcessingComplete(bool success)
        {
            TransactionModel.TransactionSuccessful = success;

            if (!success || !EasyIntegrator.ResultsFields.ResultStatus || !EasyIntegrator.NeedSignature())
            {
                ChangeStep(Step.Results);
            }
        }

        private void Close()
        {
            TryCloseScreen();
        }

        /// <summary>
        /// Cancel and both local rejection paths send Accepted = false, and each one clears the
        /// stored signature through this handler.
        /// </summary>
        private void HandleSignatureAcceptance(SignatureAcceptance acceptance)
        {
            if(!acceptance.Accepted)
                EasyIntegrator.ResultsFields.Signature = string.Empty;
        }
        
        /// <summary>
        /// When the device displays signatures, the signature is stored, marked for redo if
        /// invalid, and then sent either to the verification setup or to the Signature step.
        /// Otherwise a device that exists but does not display signatures has ResultStatus forced
        /// true, and the flow goes to verification or straight to Results.
        /// </summary>
        private void HandleSignatureCaptured(SignatureCaptured signatureInfo)
        {
            if (CurrentStep < Step.Signature)
            {
                var sig = signatureInfo.Signature;

                if (EasyIntegrator.TheDevice != null && EasyIntegrator.TheDevice.DisplaySignature)
                {
                    
                    EasyIntegrator.ResultsFields.Signature = sig;
                    if (!EasyIntegrator.ResultsFields.Signature.IsValidSignature()) _shouldRedoSignature = true;
                    
                    if (EasyIntegrator.TheDevice.DeviceName.Equals("Clover") &&
                        signatureInfo.VerifySignatureRequest != null)
                    {
                        Dispatch(() => SetupForSignature(signatureInfo.VerifySignatureRequest),
                            DispatcherPriority.Normal);
                    }
                    else
                    {
                        ChangeStep(Step.Signature);
                    }
                }
                else
                {
                    if (EasyIntegrator.TheDevice != null && !EasyIntegrator.TheDevice.DisplaySignature)
                    {
                        EasyIntegrator.ResultsFields.ResultStatus = true;
                    }

                    EasyIntegrator.ResultsFields.Signature = sig;

                    if (EasyIntegrator.TheDevice.DeviceName.Equals("Clover") &&
                        signatureInfo.VerifySignatureRequest != null)
                    {
                        Dispatch(() => SetupForSignature(signatureInfo.VerifySignatureRequest),
                            DispatcherPriority.Normal);
                    }
                    else
                    {
                        ChangeStep(Step.Results);
                    }
                }
            }

            // Runs even when the capture was ignored because of the step.
            TryActivateWindow();
        }

        /// <summary>
        /// Clears the stored signature through the rejection message and moves back to
        /// GetSignature. Because GetSignature &lt; Signature, the device's next capture is handled
        /// again. The device request runs in the background so that the UI thread is not blocked.
        /// </summary>
        private void RedoSignature()
        {
            MessageBus.Send(new SignatureAcceptance() {Accepted = false});
            ChangeStep(Step.GetSignature);
            this.InBackground(() => EasyIntegrator.TheDevice.RequestSignature());
        }

        /// <summary>
        /// Only forwards the rejection to the IClover device. No step change or acceptance message
        /// is made here.
        /// </summary>
        private void RedoSignature(object verifySignatureRequest)
        {
            ((IClover)EasyIntegrator.TheDevice).RejectSignature(verifySignatureRequest);
        }

        /// <summary>
        /// The acceptance message is sent before the move to Results, so its subscribers act before
        /// the results setup runs.
        /// </summary>
        private void AcceptSignature()
        {
            MessageBus.Send(new SignatureAcceptance() {Accepted = true});
            ChangeStep(Step.Results);
        }

        /// <summary>
        /// Announces acceptance and forwards the request to the IClover device, without changing
        /// the step itself.
        /// </summary>
        private void AcceptSignature(object verifySignatureRequest)
        {
            MessageBus.Send(new SignatureAcceptance() {Accepted = true});
            ((IClover)EasyIntegrator.TheDevice).AcceptSignature(verifySignatureRequest);
        }

        /// <summary>
        /// Broadcasts CancelTransaction to the other subscribers before trying to close this
        /// screen.
        /// </summary>
        private void HandleShutdown(Shutdown shutdownInfo)
        {
            MessageBus.Send(new CancelTransaction());
            TryCloseScreen();
        }

        public void DisableCardEntryInput(bool yesOrNo)
        {
            CardEntryModel.disableCardEntryInput(yesOrNo);
        }
        
        /// <summary>
        /// Repeated SignatureStarted messages do nothing once the screen is in GetSignature,
        /// because of the guard in ChangeStep.
        /// </summary>
        private void HandleSignatureStarted(SignatureStarted signatureStarted)
        {
            ChangeStep(Step.GetSignature);
        }

        /// <summary>
        /// Process consults this flag for both the swipe path and the manual path.
        /// </summary>
        private bool ShouldUseEmergepay()
        {
            return EasyIntegrator.ConfigFields.UseEmergepayForManualTransactions;
        }
    }
}
