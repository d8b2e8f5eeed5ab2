/*
 * Runs the card-payment screen for several pin pad families: the constructor picks a first Step
 * from the pad and transaction type, and ChangeStep queues the matching Setup method on the
 * dispatcher, which sets the visible commands and, where needed, starts the device through
 * SetupDevice. Device results come back as message-bus responses, one TransactionComplete overload
 * per response type, each writing EasyIntegrator.ResultsFields and moving to the signature or
 * results step. Cancel, manual entry and signature buttons are rebuilt at each step and often set
 * later from background delays, so flags such as _deviceActive, _ignoreCancel, _manualEntryClicked
 * and _showingResults decide whether a late action still applies. EasyIntegrator is the shared
 * transaction state that every path reads and writes, and it is also what SaveCard and Dispose act
 * on after results are known.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using ZalraVex.Interface;
using ZalraVex.Interface.Messages;
using ZalraVex.Interface.SoftPay;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.Validation;
using com.clover.remotepay.sdk;
using RentaLia.ViewModels.Abstract;
using GalaSoft.MvvmLight.Command;
using HardwareLibrary;
using JetBrains.Annotations;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels
{
    /// <summary>
    /// Commands, Dispatch, InBackground, InBackgroundWithDelay and ForceRunDispatcher come from the
    /// base class; this class decides which command is set in each Step and when.
    /// </summary>
    public class EmvScreenViewModel : BritetecScreenViewModel, IEmvScreenViewModel
    {
        /// <summary>
        /// Cleared by ProcessManualEntry, so a later SetupForProcessing pass does not offer the
        /// Manual Entry button again after a keyed attempt.
        /// </summary>
        private bool _showManualButton = true;
        /// <summary>
        /// Cleared when the PAX Swipe Card button is used, so a later SetupForProcessing pass skips
        /// the manual-default branch and goes down the device path.
        /// </summary>
        private bool _showSwipeButton = true;

        /// <summary>
        /// Starts at Initializing, the first enum member; ChangeStep ignores a repeat of the
        /// current step, which is why Process passes through Initializing before Processing.
        /// </summary>
        private Step _currentStep;
        /// <summary>
        /// True for Mt30S and S80; set in the constructor and set again in SetupDevice after the
        /// device is prepared.
        /// </summary>
        private bool _isPax;
        /// <summary>
        /// Filled by Initialize from the Devices configuration; stays empty for pads other than
        /// Vx820, MT30S and S80, and SetupDevice passes it to SetPort either way.
        /// </summary>
        private string _port;

        /// <summary>
        /// Like the other model properties, the setter raises PropertyChanged only when the new
        /// value differs by Equals.
        /// </summary>
        public AmountModel AmountModel
        {
            get => _amountModel;
            set
            {
                if (Equals(_amountModel, value)) return;
                _amountModel = value;
                OnPropertyChanged();
            }
        }

        public ResultsModel ResultsModel
        {
            get => _resultsModel;
            set
            {
                if (Equals(_resultsModel, value)) return;
                _resultsModel = value;
                OnPropertyChanged();
            }
        }

        public CardEntryModel CardEntryModel
        {
            get => _cardEntryModel;
            set
            {
                if (Equals(_cardEntryModel, value)) return;
                _cardEntryModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read only by ProcessManualEntry, and only when UseLevel2 is configured.
        /// </summary>
        private Level2TaxModel TaxModel { get; }

        public SignatureModel SignatureModel
        {
            get => _signatureModel;
            set
            {
                if (Equals(_signatureModel, value)) return;
                _signatureModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Non-null only while a Clover signature verification is pending; when set, Accept, Redo
        /// and Skip forward the request to the Clover device instead of changing the step locally.
        /// </summary>
        public VerifySignatureRequest VerifySignatureRequest
        {
            get => _verifySignatureRequest;
            set
            {
                if (Equals(_verifySignatureRequest, value)) return;
                _verifySignatureRequest = value;
                OnPropertyChanged();
            }
        }

        private bool _skipShowSignature;
        /// <summary>
        /// Set by SkipSignature; once true, SignatureCaptured stops moving the screen to
        /// ShowSignature for the rest of this screen's life.
        /// </summary>
        private bool _signatureSkipped;

        /// <summary>
        /// Keeps the voice authorization alert to a single showing per screen, even though
        /// ShowVoiceAuthWarning can run many times.
        /// </summary>
        private bool _warningShown;
        /// <summary>
        /// True after SetupDevice starts DoTransaction; cleared by the PAX and MP200 handlers, by
        /// manual entry and by skipping a signature. Cancel uses it to choose between asking the
        /// device to cancel and going straight to Results.
        /// </summary>
        private bool _deviceActive;
        /// <summary>
        /// Created by SetUpManualEntryButtonForPax with a 100 ms period; CheckDeviceStatus disposes
        /// it when the device leaves the cancellable state.
        /// </summary>
        private Timer _deviceStatusTimer;
        /// <summary>
        /// Set when the cashier presses Manual Entry; it keeps CheckDeviceStatus from removing the
        /// Cancel command and sends SetupForProcessing into its manual re-entry branch.
        /// </summary>
        private bool _manualEntryClicked;
        /// <summary>
        /// Set once ProcessManualEntry passes validation so Cancel clicks are dropped; the
        /// ProcessorResponse, PosLink, Ingenico, MP200 and TransLink handlers clear it again.
        /// </summary>
        private bool _ignoreCancel;
        /// <summary>
        /// Raised by a RedoSignature message or a failed RequestSignature; SetupShowSignature
        /// consumes it to hide Accept and prompt for a new signature.
        /// </summary>
        private bool _shouldRedoSignature;
        /// <summary>
        /// Set on entering Results; delayed actions in SetCancelCommand and SetUpManualEntryButton
        /// check it so no Cancel or Manual Entry button appears on the results screen.
        /// </summary>
        private bool _showingResults;
        
        /// <summary>
        /// Stores the models, subscribes to the bus, reads the port and then chooses the first
        /// step. Handlers are registered before ChangeStep queues any setup, so a response produced
        /// by that setup already has a receiver.
        /// </summary>
        public EmvScreenViewModel(IEasyIntegrator easyIntegrator, AmountModel amountModel, ResultsModel resultsModel, CardEntryModel cardEntryModel,
            Level2TaxModel taxModel, SignatureModel signatureModel, TransactionModel transactionModel, IValidator<CardEntryModel> cardValidator)
            : base(easyIntegrator, transactionModel, Dispatcher.CurrentDispatcher)
        {
            AmountModel = amountModel;
            ResultsModel = resultsModel;
            CardEntryModel = cardEntryModel;
            TaxModel = taxModel;
            // Voice authorization starts hidden; SetupForProcessing, the TransLink branch of
            // SetupDevice and the Manual Entry button turn it on when they apply.
            CardEntryModel.ShowVoiceAuth = false;
            SignatureModel = signatureModel;
            _cardValidator = cardValidator;
            InTestMode = easyIntegrator.CommunicationFields.InTestMode;
            // Watches the voice authorization checkbox so checking it switches the transaction to
            // CreditForce.
            CardEntryModel.PropertyChanged += ProcessingModelOnPropertyChanged;

            // Forward messages ----
            MessageBus.Receive<ProcessorResponse>(this, TransactionComplete);
            // Each device family publishes its own response type; the C# overload chosen here
            // routes it to the matching TransactionComplete method.
            MessageBus.Receive<PosLinkPaymentResponse>(this, TransactionComplete);
            MessageBus.Receive<IngenicoPaymentResponse>(this, TransactionComplete);
            MessageBus.Receive<Mp200PaymentResponse>(this, TransactionComplete);
            MessageBus.Receive<CloverPaymentResponse>(this, TransactionComplete);
            // A CancelTransaction message acts like the Cancel button, including the _ignoreCancel
            // check during manual processing.
            MessageBus.Receive<CancelTransaction>(this, (message) => Cancel());
            MessageBus.Receive<TransLinkResponse>(this, TransactionComplete);
            MessageBus.Receive<IgnoreSignatureOnce>(this, (message) => _skipShowSignature = true);
            MessageBus.Receive<SignatureCaptured>(this, SignatureCaptured);
            MessageBus.Receive<SignatureStarted>(this, SignatureStarted);
            // Restarts DoTransaction 3 seconds after a PAX swipe error, on a background thread,
            // without going through SetupDevice, so the port and cancel command stay as they were.
            MessageBus.Receive<ReactivateOnPaxDeviceSwipeError>(this, (_) =>
            {
                InBackgroundWithDelay(() =>
                {
                    EasyIntegrator.TheDevice.DoTransaction();
                }, new TimeSpan(hours: 0, minutes: 0, seconds: 3));
            });
            // Locks the keyed-entry form and removes Process, then ForceRunDispatcher is called,
            // as after most command changes made away from a dispatched setup.
            MessageBus.Receive<DisableManualInput>(this, (_) =>
            {
                CanEditOnInputControl = false;
                ProcessCommand = null;
                ForceRunDispatcher();
            });
            // Re-sends the text as ShowAlertMessage from inside a dispatched action, so the alert
            // is raised on the dispatcher thread whichever thread published PopAlertOnUiThread.
            MessageBus.Receive<PopAlertOnUiThread>(this, (PopAlertOnUiThread message) =>
            {
                Dispatch(() =>
                {
                    MessageBus.Send(new ShowAlertMessage { Message = message.Message });
                }, DispatcherPriority.Normal);
            });
            // Removes Cancel only for now; a pending SetCancelCommand delay can still set a Cancel
            // command afterwards.
            MessageBus.Receive<RemoveCancelButtonHack>(this, _ =>
            {
                CancelCommand = null;
                ForceRunDispatcher();
            });
            // Only raises the flag; the prompt to redo appears the next time SetupShowSignature
            // runs.
            MessageBus.Receive<RedoSignature>(this, _ =>
            {
                _shouldRedoSignature = true;
            });

            // Must run before any SetupDevice call, because SetupDevice passes _port to the
            // device.
            Initialize();
            // Null when there is no device or it does not implement IEmv; the step choice below
            // then falls to Processing.
            var device = EasyIntegrator.TheDevice as IEmv;
            _isPax = EasyIntegrator.TheSelectedPinPad == SelectedPINPad.Mt30S || EasyIntegrator.TheSelectedPinPad == SelectedPINPad.S80;
            
            // PAX tip additions need the original reference; without one the screen goes straight
            // to Results carrying the error text.
            if (_isPax && EasyIntegrator.TransFields.TransType == "CreditAddTip" &&
                string.IsNullOrEmpty(EasyIntegrator.TransFields.OriginalUniqueTransRef))
            {
                MessageBus.Send(new LogMessage { Text = "Error: UniqueTransRef cannot be left empty for adding Credit Tips." });
                easyIntegrator.ResultsFields.ResultMessage = "UniqueTransRef cannot be left empty for adding Credit Tips.";
                ChangeStep(Step.Results);
            }
            else if ((device == null || !device.AllowManualEntry) &&
                EasyIntegrator.TransFields.TransType == "CreditForce" && EasyIntegrator.TheSelectedPinPad != SelectedPINPad.Clover)
            {
                MessageBus.Send(new LogMessage { Text =
                    "Error:EmvScreenViewModel.cs:EmvScreenViewModel():  Current Settings do not allow Credit Force transaction.  Must have device settings to allow Manual Entry.  "});
                easyIntegrator.ResultsFields.ResultMessage = "Current Settings do not allow Credit Force Transaction.";
                ChangeStep(Step.Results);
            }
            else
            {
                // True for a Clover CreditForce whose device requires voice authorization and that
                // has no approval number yet; the cast assumes a Clover pad's device implements
                // IClover.
                var voiceAuth = easyIntegrator.TheSelectedPinPad == SelectedPINPad.Clover &&
                                EasyIntegrator.TransFields.TransType == "CreditForce" &&
                                ((IClover)EasyIntegrator.TheDevice).RequireVoiceAuthOnCreditForce &&
                                string.IsNullOrEmpty(EasyIntegrator.TransFields.ApprovalNumber);
                                    
                // Example: a sale on an IEmv device with AllowManualEntry starts at
                // WaitingForInput; a void always starts at Processing, as does any device that is
                // not IEmv.
                ChangeStep(device != null && (device.AllowManualEntry || voiceAuth) && !Trans.isVoid(easyIntegrator.TransFields.TransType) ?
                    Step.WaitingForInput : Step.Processing);
            }

            // Only the Mt30S takes its SkipSignature default from the device; every other pad
            // starts with SkipSignature false.
            if (EasyIntegrator.TheSelectedPinPad == SelectedPINPad.Mt30S && device != null)
                CardEntryModel.SkipSignature = device.SkipSignature;
            else
                CardEntryModel.SkipSignature = false;
                
            TryActivateWindow();
        }

        /// <summary>
        /// The CreditForce fields are switched on at every call, while the alert itself is guarded
        /// by _warningShown.
        /// </summary>
        private void ShowVoiceAuthWarning()
        {
            ToggleCreditForceFields(true);

            if (_warningShown) return;
            _warningShown = true;
            MessageBus.Send(new ShowAlertMessage { Message = Errors.VoiceAuthWarning });
        }

        /// <summary>
        /// Only IsVoiceAuth is handled. Checking it forces TransType to CreditForce; unchecking
        /// swaps the Process command back but leaves TransType as CreditForce.
        /// </summary>
        private void ProcessingModelOnPropertyChanged(object o, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(CardEntryModel.IsVoiceAuth):
                    if (CardEntryModel.IsVoiceAuth)
                    {
                        ShowVoiceAuthWarning();
                        EasyIntegrator.TransFields.TransType = "CreditForce";
                    }
                    else
                    {
                        ToggleCreditForceFields(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Acts on non-PAX devices and on PAX devices that do not default to manual; a PAX device
        /// that defaults to manual keeps its current ProcessCommand. With showCreditForce true,
        /// Process runs Process() for voice authorization; otherwise it runs ProcessManualEntry or
        /// is removed.
        /// </summary>
        private void ToggleCreditForceFields(bool showCreditForce)
        {
            if ((_isPax && ((IPax)EasyIntegrator.TheDevice != null &&
                            !((IPax)EasyIntegrator.TheDevice).DefaultToManual)) ||
                !_isPax)
            {
                // The negated test means card data is present or the device defaults to manual.
                // Example: empty CardData with DefaultToManual false leaves no Process command;
                // any card data restores it.
                var processManualEntryCommand = !(string.IsNullOrEmpty(CardEntryModel.CardData) &&
                                     !((IEmv)EasyIntegrator.TheDevice).DefaultToManual)
                    ? new RelayCommand(() =>
                    {
                        MessageBus.Send(new LogMessage { Text = "Process button clicked." });
                        ProcessManualEntry();
                    }, false)
                    : null;

                ProcessCommand = showCreditForce ? new RelayCommand(() =>
                {
                    MessageBus.Send(new LogMessage { Text = "Process button clicked." });
                    Process();
                }, false) : processManualEntryCommand;
            }
        }

        /// <summary>
        /// Maps the selected pad to its configuration element name and reads that element's Port
        /// attribute; any other pad leaves the key empty and _port stays empty.
        /// </summary>
        private void Initialize()
        {
            var devicesElement = EasyIntegrator.DocParams.DocumentElement.GetElement("Devices");
            string key = "";
            switch (EasyIntegrator.TheSelectedPinPad)
            {
                case SelectedPINPad.Vx820:
                    key = "Vx820";
                    break;
                case SelectedPINPad.Mt30S:
                    key = "MT30S";
                    break;
                case SelectedPINPad.S80:
                    key = "S80";
                    break;
            }

            _port = "";
            if (!string.IsNullOrEmpty(key))
            {
                _port = devicesElement.GetElement(key, true).GetAttribute("Port");
            }
        }

        /// <summary>
        /// Waits the given seconds on a background thread, then sets the command only if results
        /// are not yet showing and the device can still cancel or the cashier chose manual entry.
        /// Example: SetCancelCommand(5, cmd) shows Cancel about 5 seconds later.
        /// </summary>
        private void SetCancelCommand(int seconds, RelayCommand commandToSet)
        {
            InBackgroundWithDelay(() =>
            {
                if (!_showingResults && (CanCancelOnDevice() || _manualEntryClicked))
                {
                    CancelCommand = commandToSet;
                    ForceRunDispatcher();
                }
            }, new TimeSpan(hours: 0, minutes: 0, seconds: seconds));
        }

        /// <summary>
        /// Shows Connecting, prepares the device and closes the screen if none loaded. With
        /// startTransaction false the device is prepared and given its port but DoTransaction is
        /// not started, as for a CreditForce still waiting for voice authorization.
        /// </summary>
        private void SetupDevice(bool startTransaction = true)
        {
            MessageBus.Send(new UpdateProgressLabel { Text = "Connecting", IsWaitingMessage = true });
            EasyIntegrator.PrepareDevice();
            if (EasyIntegrator.TheDevice == null)
            {
                EasyIntegrator.ResultsFields.ResultMessage = "Unable to load device.";
                TryCloseScreen();
            }
            else
            {
                EasyIntegrator.TheDevice.SetPort(_port);
                if (startTransaction)
                {
                    // DoTransaction runs in the background; _deviceActive becomes true as soon as
                    // it is queued, not when it finishes.
                    InBackground(EasyIntegrator.TheDevice.DoTransaction);
                    _deviceActive = true;
                }
                // Computed again after PrepareDevice so the PAX flag matches the pad that was
                // actually prepared.
                _isPax = EasyIntegrator.TheSelectedPinPad == SelectedPINPad.Mt30S || EasyIntegrator.TheSelectedPinPad == SelectedPINPad.S80;

                var cancelWaitTime = 30;
                Action enableCancel = null;
                var manualProcess = false;
                switch (EasyIntegrator.TheSelectedPinPad)
                {
                    case SelectedPINPad.TransLink:
                        CardEntryModel.ShowVoiceAuth = EasyIntegrator.TransFields.TransType == "CreditForce";
                        // cancelWaitTime is in milliseconds: 165000 is 165 seconds for TransLink
                        // and 5000 is 5 seconds for PAX and MP200. The fallback of 30 is never
                        // used, because enableCancel stays null for other pads.
                        cancelWaitTime = 165000;
                        enableCancel = () =>
                        {
                            // Voids never get a Cancel button here. For other TransLink
                            // transactions, Cancel appears 5 seconds after the 165-second wait, so
                            // about 170 seconds after the transaction starts.
                            if (Trans.isVoid(EasyIntegrator.TransFields.TransType)) return;
                            SetCancelCommand(5, new RelayCommand(Cancel, false));
                        };
                        break;
                    // A pattern case with a guard: it matches any pad for which the PAX or MP200
                    // test holds, and manual entry support decides whether the wait below is
                    // synchronous.
                    case SelectedPINPad _ when _isPax ||
                                               EasyIntegrator.TheSelectedPinPad == SelectedPINPad.MP200:
                        cancelWaitTime = 5000;
                        var device = EasyIntegrator.TheDevice as IEmv;
                        manualProcess = device != null && device.AllowManualEntry;
                        enableCancel = () =>
                        {
                            // Voids get no Cancel. With the device running, SoftwareCancel appears
                            // after a further 5 seconds; otherwise a cancel that goes straight to
                            // Results is set at once.
                            if (!Trans.isVoid(EasyIntegrator.TransFields.TransType))
                            {
                                if (_deviceActive)
                                    SetCancelCommand(5, new RelayCommand(SoftwareCancel, false));
                                else
                                    CancelCommand = new RelayCommand(ManualEntryDefaultCancel, false);
                            }
                        };
                        break;
                }

                if (enableCancel != null)
                {
                    // With manual entry allowed, the calling thread sleeps 5000 ms and then
                    // enables Cancel; when SetupDevice is reached from SetupForProcessing, that is
                    // the dispatcher thread. Otherwise the action runs later on a background
                    // thread.
                    if (manualProcess)
                    {
                        ForceRunDispatcher();
                        Thread.Sleep(millisecondsTimeout: cancelWaitTime);
                        enableCancel();
                    }
                    else
                    {
                        InBackgroundWithDelay(enableCancel,
                            TimeSpan.FromMilliseconds(cancelWaitTime));
                    }
                }
            }
        }

        /// <summary>
        /// On a failed or unfinished transaction, an empty message becomes Cancelled and Vx820 and
        /// S80 pads are reset; whenever a device exists it is then put offline, whether the
        /// transaction succeeded or not.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (!EasyIntegrator.ResultsFields.ResultStatus)
            {
                if (string.IsNullOrWhiteSpace(EasyIntegrator.ResultsFields.ResultMessage))
                {
                    EasyIntegrator.ResultsFields.ResultMessage = "Cancelled";
                }

                if (EasyIntegrator.TheSelectedPinPad == SelectedPINPad.Vx820 || EasyIntegrator.TheSelectedPinPad == SelectedPINPad.S80)
                {
                    EasyIntegrator.TheDevice?.ResetPinpad();
                }
            }

            if (EasyIntegrator.TheDevice == null) return;

            EasyIntegrator.TheDevice.Offline();
        }

        /// <summary>
        /// Records the step and queues its setup on the dispatcher at Normal priority, so the setup
        /// runs after the caller returns rather than inside it. Initializing has no setup and is
        /// used only to make the next ChangeStep differ from the current one.
        /// </summary>
        private void ChangeStep(Step step)
        {
            if (step == _currentStep) return;

            _currentStep = step;
            switch (step)
            {
                case Step.WaitingForInput:
                    Dispatch(SetupForInput, DispatcherPriority.Normal);
                    break;
                case Step.Processing:
                    Dispatch(SetupForProcessing, DispatcherPriority.Normal);
                    break;
                case Step.ProcessManual:
                    Dispatch(SetupForManualProcessing, DispatcherPriority.Normal);
                    break;
                case Step.ShowSignature:
                    Dispatch(SetupShowSignature, DispatcherPriority.Normal);
                    break;
                case Step.GetSignature:
                    Dispatch(SetupGetSignature, DispatcherPriority.Normal);
                    break;
                case Step.Results:
                    Dispatch(SetupResults, DispatcherPriority.Normal);
                    break;
            }
        }

        /// <summary>
        /// Removes every command and locks the form while a validated keyed transaction is handed
        /// to the device or gateway.
        /// </summary>
        private void SetupForManualProcessing()
        {
            AcceptCommand = null;
            CancelCommand = null;
            RedoCommand = null;
            CloseCommand = null;
            ProcessCommand = null;
            SaveCardCommand = null;
            CanEditOnInputControl = false;
            MessageBus.Send(new UpdateProgressLabel { Text = "Processing transaction", IsWaitingMessage = true });
        }

        /// <summary>
        /// Non-PAX devices can always cancel. A PAX device can cancel when its status is
        /// ReadyForCardInput or when tip modification is allowed; the single bar is a plain OR of
        /// the two values already read.
        /// </summary>
        private bool CanCancelOnDevice()
        {
            var device = EasyIntegrator.TheDevice as IPax;
            if (device == null) return true;

            var val = device.GetCurrentDeviceStatus();
            var allowModifyTip = EasyIntegrator.ConfigFields.AllowModifyTip;

            return val == PaxReportStatus.ReadyForCardInput | allowModifyTip;
        }

        /// <summary>
        /// Timer callback, every 100 ms on a thread-pool thread. While cancel is possible it does
        /// nothing; the first time it is not, it removes the Manual Entry button and Cancel, unless
        /// manual entry was chosen, and disposes the timer so polling stops.
        /// </summary>
        private void CheckDeviceStatus(object state)
        {
            if (CanCancelOnDevice()) return;

            if (!_manualEntryClicked)
            {
                Dispatch(SubRegressCommands.Clear);
                CancelCommand = null;
            }
            _deviceStatusTimer.Dispose();
        }

        /// <summary>
        /// Resets the commands, sets the progress text and input views, and then takes one of three
        /// paths: a manual-default start with an optional Swipe button, starting the device, or
        /// returning to a screen where the device is already active or manual entry is in progress.
        /// </summary>
        private void SetupForProcessing()
        {
            AcceptCommand = null;
            CancelCommand = null;
            RedoCommand = null;
            CloseCommand = null;
            SaveCardCommand = null;
            ProcessCommand = null;
            CancelText = "CANCEL";
            RedoText = "REDO";
            // Chained assignment: both flags become true for CreditForce and false for everything
            // else.
            CardEntryModel.ShowVoiceAuth =
                CardEntryModel.IsVoiceAuth = EasyIntegrator.TransFields.TransType == "CreditForce";

            // Example: a sale being swiped, or one with no card data yet, shows the Connecting
            // wait message; a sale with keyed card data shows the customer message instead, and a
            // void always does.
            var connecting = !Trans.isVoid(EasyIntegrator.TransFields.TransType) &&
                (CardEntryModel.IsSwipe || string.IsNullOrEmpty(CardEntryModel.CardData));
            MessageBus.Send(new UpdateProgressLabel { Text = connecting ? "Connecting" : "Waiting for customer to complete transaction.", 
                IsWaitingMessage = connecting});
            // Voids hide the amount.
            AmountModel.ShowAmount = !Trans.isVoid(EasyIntegrator.TransFields.TransType);

            // Both views are resolved from the container on every pass, so each time this setup
            // runs it gets the instances the container returns.
            InputControl = IOC.Kernel.Container.GetInstance<ISmartDeviceManualEntryView>();
            SummaryControl = IOC.Kernel.Container.GetInstance<ISaleSummaryView>();
            SubRegressCommands.Clear();
            var device = EasyIntegrator.TheDevice as IEmv;
            
            // True for any device that defaults to manual, on a screen number other than 0, for
            // anything but a void. Such sales start in manual mode and may offer a swipe button.
            var startsInManualEntry = device != null &&
                device.DefaultToManual && 
                !Trans.isVoid(EasyIntegrator.TransFields.TransType) &&
                EasyIntegrator.ConfigFields.ScreenNumber != 0;

            // True for any pad except the Vx820 that allows manual entry. The cast throws if the
            // device does not implement IEmv.
            bool offersManualEntry = EasyIntegrator.TheSelectedPinPad != SelectedPINPad.Vx820 &&
                            ((IEmv)EasyIntegrator.TheDevice).AllowManualEntry;

            // The Manual Entry button needs all of: the button not yet used, no manual-default
            // start, a pad other than Vx820 that allows manual entry, and a transaction type other
            // than CreditAddTip, debit or CreditForce. PAX devices wait on device status; others
            // wait a fixed time.
            if (_showManualButton && !startsInManualEntry && offersManualEntry && EasyIntegrator.TransFields.TransType != "CreditAddTip" && 
                !Trans.isDebit(EasyIntegrator.TransFields.TransType) && EasyIntegrator.TransFields.TransType != "CreditForce")
            {
                InBackground(() =>
                {
                    if (EasyIntegrator.TheDevice is IPax)
                    {
                        SetUpManualEntryButtonForPax();
                    }
                    else
                    {
                        Thread.Sleep(9000); // to let any errors from the device bubble up to the surface before enabling the manual entry. This can cause a race condition otherwise with bad timing.
                        SetUpManualEntryButton();
                    }
                });
            }

            // Manual-default start: the device is not started, software cancel is enabled, Cancel
            // goes straight to Results, and Process submits the keyed card unless a successful
            // result is already recorded.
            if (startsInManualEntry && !Trans.isDebit(EasyIntegrator.TransFields.TransType) && _showSwipeButton)
            {
                MessageBus.Send(new UpdateProgressLabel {Text = "Manual Entry: Waiting for Cashier", IsWaitingMessage = true});
                _deviceActive = false;
                EasyIntegrator.AllowSoftwareCancel = true;
                CancelCommand = new RelayCommand(ManualEntryDefaultCancel, false);
                ProcessCommand = new RelayCommand(()=>
                {
                    MessageBus.Send(new LogMessage { Text = "Process button clicked." });
                    ProcessCommand = null;
                    CancelCommand = null;
                    ForceRunDispatcher();
                    if(!EasyIntegrator.ResultsFields.ResultStatus)
                        ProcessManualEntry();
                }, false);
                // Only PAX pads offer Swipe Card. It clears the form and the commands, starts the
                // device through SetupDevice, and restores a SoftwareCancel command 3 seconds
                // later; clearing _showSwipeButton keeps later passes off this branch.
                if(_isPax)
                SubRegressCommands.Add("Swipe Card", new RelayCommand(() =>
                {
                    MessageBus.Send(new LogMessage { Text = "Swipe button clicked." });
                    MessageBus.Send(new ClearForm());
                    ProcessCommand = null;
                    CancelCommand = null;
                    InBackgroundWithDelay(()=> { 
                        CancelCommand = new RelayCommand(SoftwareCancel, false);
                        ForceRunDispatcher();
                    }, new TimeSpan(hours: 0, minutes: 0, seconds: 3)); // Once it's no longer the 'Swipe Card' Selection.
                    CanEditOnInputControl = false;
                    Dispatch(SubRegressCommands.Clear);
                    _showSwipeButton = false;
                    ForceRunDispatcher();
                    SetupDevice();
                }, false));
                ForceRunDispatcher();
            }
            else if (!_deviceActive && string.IsNullOrEmpty(CardEntryModel.CardData) && !_manualEntryClicked)
            {
                if (EasyIntegrator.TransFields.TransType == "CreditForce")
                {
                    CardEntryModel.ShowVoiceAuth = true;
                }
                var clover = EasyIntegrator.TransFields.TransType.Equals("CreditForce") && 
                             EasyIntegrator.TheSelectedPinPad == SelectedPINPad.Clover;
                var voiceAuth = clover &&
                                ((IClover) EasyIntegrator.TheDevice).RequireVoiceAuthOnCreditForce &&
                                string.IsNullOrEmpty(EasyIntegrator.TransFields.ApprovalNumber);
                // Example: a Clover CreditForce that requires voice authorization and has no
                // ApprovalNumber yields voiceAuth true, so the device is prepared without
                // starting; a non-CreditForce transaction always starts.
                SetupDevice(startTransaction: EasyIntegrator.TransFields.TransType != "CreditForce"
                                              || (clover && !voiceAuth));
            }
            else
            {
                // Reached when the device is already active, card data exists, or manual entry was
                // chosen. Manual entry re-opens the form with a plain Cancel; otherwise
                // SoftwareCancel appears after 5 seconds.
                if (_manualEntryClicked)
                {
                    MessageBus.Send(new UpdateProgressLabel {Text = "Manual Entry: Waiting for Cashier", IsWaitingMessage = true});
                    CanEditOnInputControl = true;
                    CardEntryModel.CardNumberFocus = true;
                    CancelCommand = new RelayCommand(Cancel, false);
                }
                else SetCancelCommand(5, new RelayCommand(SoftwareCancel, false));
            }
        }

        /// <summary>
        /// Adds the Manual Entry button on the dispatcher unless results are already showing. Its
        /// handler stops the device transaction, waits for the device to go idle, and then turns
        /// the screen into a keyed-entry form with Clear, Cancel and Process.
        /// </summary>
        private void SetUpManualEntryButton()
        {
            if (!_showingResults)
            {
                Dispatch(() =>
                {
                    SubRegressCommands.Add("Manual Entry", new RelayCommand(() =>
                    {
                        // A PAX device that is no longer ready for card input ignores the click
                        // and keeps the button.
                        if (!CanCancelOnDevice()) return;
                        Dispatch(SubRegressCommands.Clear);

                        _manualEntryClicked = true;
                        CanEditOnInputControl = true;
                        MessageBus.Send(new LogMessage { Text = "Manual Entry button clicked." });
                        // Voice authorization is offered for keyed entry except on returns or when
                        // DisableVoiceAuth is set.
                        CardEntryModel.ShowVoiceAuth = !Trans.isReturn(EasyIntegrator.TransFields.TransType) && !EasyIntegrator.ConfigFields.DisableVoiceAuth;
                        ForceRunDispatcher();
                        MessageBus.Send(new AbortCurrent());

                        // Polls once a second up to 20 times. Example: if the device stops waiting
                        // on the third poll, the handler goes on after about 3 seconds; if it is
                        // still waiting after 20 polls, the handler returns with no Process
                        // command set.
                        var retryCount = 20;
                        var waiting = ((IEmv) EasyIntegrator.TheDevice).WaitingForResult();
                        while (retryCount >= 1 && waiting)
                        {
                            Thread.Sleep(1000);
                            retryCount--;
                            waiting = ((IEmv) EasyIntegrator.TheDevice).WaitingForResult();
                        }
                        if (waiting) return;
                        _deviceActive = false;
                        MessageBus.Send(new UpdateProgressLabel {Text = "Manual Entry: Waiting for Cashier", IsWaitingMessage = true});

                        // A Clover device needs its own transaction cancelled before it will allow
                        // keyed entry.
                        if (EasyIntegrator.TheDevice.IsClover())
                        {
                            ((IClover) EasyIntegrator.TheDevice).CancelTransactionToAllowManualEntry();
                        }

                        Dispatch(() =>
                        {
                            SubRegressCommands.Add("Clear", new RelayCommand(() =>
                            {
                                MessageBus.Send(new ClearForm());
                            }, false));
                        });

                        // Stops here if the form was locked meanwhile, for example by
                        // DisableManualInput, or if a successful result already arrived.
                        if(!CanEditOnInputControl || EasyIntegrator.ResultsFields.ResultStatus) return;

                        CancelCommand = new RelayCommand(Cancel, false);
                        // Clicks with an empty card number are ignored; a valid click removes
                        // Process and Cancel before submitting, so a second click cannot submit
                        // again.
                        ProcessCommand = new RelayCommand(() =>
                        {
                            if(string.IsNullOrWhiteSpace(CardEntryModel.CardNumber))
                                return;
                            MessageBus.Send(new LogMessage {Text = "Process button clicked."});
                            ProcessCommand = null;
                            CancelCommand = null;
                            ForceRunDispatcher();
                            if (!EasyIntegrator.ResultsFields.ResultStatus)
                            {
                                ProcessManualEntry();
                            }
                        }, false);

                        CardEntryModel.CardNumberFocus = false; // force it off and back on so the cursor focuses on the control.
                        CardEntryModel.CardNumberFocus = true;
                    }, false));
                });
            }
        }

        /// <summary>
        /// With AllowModifyTip it waits a fixed second, since CanCancelOnDevice is then true
        /// anyway; otherwise it polls every 500 ms, with no limit, until the device is ready for
        /// card input. The status timer starts at once and then fires every 100 ms.
        /// </summary>
        private void SetUpManualEntryButtonForPax()
        {
            if(EasyIntegrator.ConfigFields.AllowModifyTip)
                Thread.Sleep(millisecondsTimeout: 1000);
            else
                while (!CanCancelOnDevice())
                {
                    Thread.Sleep(millisecondsTimeout: 500);
                }
            SetUpManualEntryButton();
            _deviceStatusTimer = new Timer(CheckDeviceStatus, null, 0, 100);
        }

        /// <summary>
        /// Builds on SetupForProcessing, then chooses the Process command by transaction type:
        /// CreditForce shows the voice authorization fields and alert, anything else gets the
        /// manual-entry Process command if ToggleCreditForceFields allows one.
        /// </summary>
        private void SetupForInput()
        {
            SetupForProcessing();
            CancelText = "CANCEL";
            RedoText = "REDO";
            if (EasyIntegrator.TransFields.TransType == "CreditForce") ShowVoiceAuthWarning();
            else ToggleCreditForceFields(false);
            CardEntryModel.CardNumberFocus = false;
            CardEntryModel.CardNumberFocus = true;
            TryActivateWindow();
        }

        /// <summary>
        /// While the customer signs no commands are shown; Skip Signature is then set from a
        /// background action through InBackgroundWithDelay with zero delay rather than directly in
        /// this setup.
        /// </summary>
        private void SetupGetSignature()
        {
            CancelCommand = null;
            AcceptCommand = null;
            RedoCommand = null;
            SaveCardCommand = null;
            SubRegressCommands.Clear();
            CancelText = "SKIP SIGNATURE";
            CanEditOnInputControl = false;
            InputControl = IOC.Kernel.Container.GetInstance<ISignatureView>();
            AcceptButtonFocus = false;
            CardEntryModel.ShowVoiceAuth = false;
            InBackgroundWithDelay(() =>
            {
                CancelCommand = new RelayCommand(SkipSignature, false);
            }, TimeSpan.Zero);
        }

        /// <summary>
        /// Offers Accept, Redo and Skip; Redo is labelled REJECT during a Clover verification. A
        /// pending redo request hides Accept, focuses Redo, and is cleared so the next showing is
        /// normal.
        /// </summary>
        private void SetupShowSignature()
        {
            ProcessCommand = null;
            CloseCommand = null;
            SubRegressCommands.Clear();
            CancelCommand = new RelayCommand(SkipSignature, false);
            CancelText = "SKIP SIGNATURE";
            RedoText = VerifySignatureRequest != null ? "REJECT" : RedoText;
            AcceptCommand = new RelayCommand(AcceptSignature, false);
            RedoCommand = new RelayCommand(RedoSignature, false);
            SaveCardCommand = null;
            InputControl = IOC.Kernel.Container.GetInstance<ISignatureView>();
            CanEditOnInputControl = true;
            TryActivateWindow();
            if (_shouldRedoSignature)
            {
                AcceptButtonVisibilityFlag = false;
                AcceptButtonFocus = false;
                RedoButtonFocus = true;
                MessageBus.Send(new UpdateProgressLabel { Text = "Signature is Unreadable. Please Redo." });
                _shouldRedoSignature = false;
            }
            else
            {
                AcceptButtonVisibilityFlag = true;
                RedoButtonFocus = false;
                AcceptButtonFocus = true;
            }
        }

        /// <summary>
        /// Removes Save Card and Close, stores the token work in EasyIntegrator.PostAction and
        /// closes the screen. The action clears PostAction when it starts, runs CreditSaveCard with
        /// the device ignored, and keeps the purchase results unless the new token is linked to
        /// them.
        /// </summary>
        private void SaveCard()
        {
            SaveCardCommand = null;
            CloseCommand = null;
            EasyIntegrator.PostAction = () =>
            {
                EasyIntegrator.PostAction = null;

                // Copy of the purchase results taken before CreditSaveCard replaces ResultsFields,
                // so they can be put back afterwards for the print dialog.
                var resultsCopy = EasyIntegrator.ResultsFields.clone2(EasyIntegrator);
                EasyIntegrator.TransFields.TransType = "CreditSaveCard";
                var savedAmount = EasyIntegrator.TransFields.AmountTotal;
                EasyIntegrator.IgnoreDevice = true;
                var respCode = EasyIntegrator.CreditSaveCard();
                EasyIntegrator.IgnoreDevice = false;
                // A non-empty response code means a token was created; its results are copied and
                // the purchase results restored before the two are compared.
                if (!string.IsNullOrWhiteSpace(respCode))
                {
                    var checkResultsFields = EasyIntegrator.ResultsFields.clone2(EasyIntegrator);

                    EasyIntegrator.ResultsFields = resultsCopy;// Change it back so follow-up print dialog gets the correct amounts.
                                                               // Check new token's data for anything that doesn't match.
                    var purchaseCardNumberLast4 = resultsCopy.MaskedAccount.Substring(resultsCopy.MaskedAccount.Length - 4, 4);
                    var tokenCardNumberLast4 = checkResultsFields.MaskedAccount.Substring(checkResultsFields.MaskedAccount.Length - 4, 4);
                    var matchErrors = new List<string>();
                    if (!purchaseCardNumberLast4.Equals(tokenCardNumberLast4)) matchErrors.Add("Card Number");
                    if (!resultsCopy.AccountExpiryDate.Equals(checkResultsFields.AccountExpiryDate)) matchErrors.Add("Expiration Date");
                    // On a mismatch the purchase results stay in place, sensitive fields are
                    // cleared, and Close and Save Card are offered again so the cashier can retry
                    // or leave.
                    if (matchErrors.Any())
                    {
                        var errorString = string.Join(", ", matchErrors);
                        MessageBus.Send(new ShowAlertMessage { Message = "Card details: " + errorString + " do not match previous transaction." });
                        EasyIntegrator.ResultsFields = resultsCopy;// Change it back so follow-up print dialog gets the correct amounts.
                        EasyIntegrator.TransFields.clearSensitiveFields();
                        CloseCommand = new RelayCommand(Close, false);
                        SaveCardCommand = new RelayCommand(SaveCard, false);
                        if (((IEmv)EasyIntegrator.TheDevice).DefaultToToken) SaveCardFocus = true;
                        else CloseButtonFocus = true;
                        return;
                    }
                    EasyIntegrator.ResultsFields.TokenSaved = true;
                    // Clover keeps the purchase UniqueTransID up to its first bar; other pads
                    // prefix PAX_ to it. Example: Clover CLOVER_77|TA_T with gateway ID G9 becomes
                    // CLOVER_77|GW_G9; PAX R1 becomes PAX_R1|GW_G9.
                    var prefix = 
                        EasyIntegrator.TheSelectedPinPad == SelectedPINPad.Clover ? 
                            (resultsCopy.UniqueTransID.Contains("|") ?
                                resultsCopy.UniqueTransID.Substring(0, resultsCopy.UniqueTransID.IndexOf('|')) : resultsCopy.UniqueTransID) :
                        "PAX_" + EasyIntegrator.ResultsFields.UniqueTransID;
                    EasyIntegrator.ResultsFields.UniqueTransID = prefix + "|GW_" + checkResultsFields.UniqueTransID;
                }
                else
                {
                    MessageBus.Send(new ShowAlertMessage { Message = "Unable to save card." });
                    EasyIntegrator.ResultsFields = resultsCopy;// Change it back so follow-up print dialog gets the correct amounts.
                    EasyIntegrator.TransFields.clearSensitiveFields();
                }
                EasyIntegrator.TransFields.AmountTotal = savedAmount; // Change it back if it changed.
            };
            TryCloseScreen();
        }

        /// <summary>
        /// Shows the results view when DisplayResultScreen is set or the device offers tokens;
        /// otherwise the screen closes at once. Save Card is offered only for a successful credit,
        /// debit or return on an IEmv device with GetToken.
        /// </summary>
        private void SetupResults()
        {
            _showingResults = true;
            MessageBus.Send(new UpdateProgressLabel { Text = "Complete"});
            CanEditOnInputControl = true;

            var device = EasyIntegrator.TheDevice as IEmv;
            var askForToken = device != null && device.GetToken;

            if (EasyIntegrator.ConfigFields.DisplayResultScreen || askForToken)
            {
                AcceptButtonVisibilityFlag = false;
                ProcessCommand = null;
                AcceptCommand = null;
                RedoCommand = null;
                CancelCommand = null;
                SubRegressCommands.Clear();
                CloseCommand = new RelayCommand(Close, false);
                if (device != null && EasyIntegrator.ResultsFields.ResultStatus)
                {
                    if (askForToken && ((Trans.isCredit(EasyIntegrator.TransFields.TransType) || Trans.isDebit(EasyIntegrator.TransFields.TransType)) || Trans.isReturn(EasyIntegrator.TransFields.TransType))) 
                    {
                        SaveCardCommand = new RelayCommand(SaveCard, false);
                        SaveCardFocus = device.DefaultToToken;
                    }
                }
                MapResultsFieldsToScreen();
                TryActivateWindow();
                // Set after SaveCardFocus so exactly one of Close and Save Card has focus.
                CloseButtonFocus = !SaveCardFocus;
                InputControl = IOC.Kernel.Container.GetInstance<IResultsView>();
                StartResultsScreenTimer();
                SummaryControl = null;
            }
            else
            {
                TryCloseScreen();
            }
        }

        /// <summary>
        /// Virtual so a derived screen can map more fields; this version fills the results model,
        /// the formatted processed amount and the success flag.
        /// </summary>
        protected virtual void MapResultsFieldsToScreen()
        {
            var results = EasyIntegrator.ResultsFields;
            ResultsModel.Initialize(EasyIntegrator);
            AmountModel.Amount = results.AmountProcessed.FormatAsAmount();
            TransactionModel.TransactionSuccessful = results.ResultStatus;
        }

        /// <summary>
        /// Handles the Vx response. Empty text means no response, a non-zero error code fails with
        /// code 101 labelled as cancelled, and otherwise success depends only on an approval code
        /// being present. The device goes offline and a new ResultsFields replaces the old one
        /// before Results.
        /// </summary>
        private void TransactionComplete(ProcessorResponse paymentResponse)
        {
            _ignoreCancel = false;
            var responseText = paymentResponse.Text;
            var resultsFields = new ResultsFields(EasyIntegrator);

            if (string.IsNullOrWhiteSpace(responseText))
            {
                resultsFields.ResultStatus = false;
                resultsFields.ResultMessage = "No response from device";
            }
            else
            {
                var response = new SoftPayResponse(responseText);
                if (response.ErrorCode != 0)
                {
                    resultsFields.ResultStatus = false;
                    resultsFields.ResultMessage = response.ErrorCode == 101 ? "Cancelled-VX" : "Error: " + response.ErrorText + "-VX";
                }
                else
                {
                    resultsFields.AmountProcessed = response.TotalAmount;
                    resultsFields.AccountCardType = CardTypeParser.GetCardType(response);
                    resultsFields.AccountEntryMethod = response.EntryIndicator == EntryIndicator.Manual ? "Keyed" : response.EntryIndicator.ToString();
                    resultsFields.MaskedAccount = response.CardAccountNumber;
                    resultsFields.ApprovalNumberResult = response.ApprovalCode;
                    resultsFields.AmountBalance = response.DiffAmountDue;
                    resultsFields.AccountExpiryDate = response.CardExpirationDate;
                    resultsFields.ResultStatus = !string.IsNullOrWhiteSpace(response.ApprovalCode);
                    resultsFields.ResultMessage = string.IsNullOrWhiteSpace(response.DeclineCode) ? "Approved-VX" : "Declined: " + response.DeclineCode + "-VX";
                    resultsFields.TransactionType = EasyIntegrator.TransFields.TransType;
                }
            }

            EasyIntegrator.TheDevice.Offline();
            resultsFields.Route = RouteInformation.Device.ToString();
            EasyIntegrator.ResultsFields = resultsFields;
            TransactionModel.TransactionSuccessful = resultsFields.ResultStatus;
            ChangeStep(Step.Results);
        }

        //Hack to get Mt30s to conform to standards
        private void TransactionComplete()
        {
            // Used as the EmergePay continuation in ProcessManualEntry; it shows whatever
            // EasyIntegrator.ResultsFields holds when the task ends, and the task's bool result is
            // not read.
            ChangeStep(Step.Results);
        }

        /// <summary>
        /// Handles PAX PosLink responses by building a fresh ResultsFields. Amount strings are in
        /// hundredths, so ApprovedAmount 1250 becomes 12.50. The terminal time is parsed as a
        /// 14-digit UTC-free stamp, with UtcNow when missing, and the zone offset keeps whole hours
        /// only, so +05:30 becomes 5.
        /// </summary>
        private void TransactionComplete(PosLinkPaymentResponse response)
        {
            _ignoreCancel = false;
            _deviceActive = false;
            var extData = response.ExtData.ParseExtData();
            var computerTime = DateTime.UtcNow;
            var computerTimeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(computerTime).Hours;
            var terminalTime = string.IsNullOrWhiteSpace(response.Timestamp) ? DateTime.UtcNow :
                DateTime.ParseExact(response.Timestamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            // ResultStatus is the approved result codes with approved text, or OK-PAX, or a
            // duplicate; for example code 000000 with text DECLINED is a failure unless
            // DuplicateTransaction. UniqueTransID is RefNum alone unless a token exists and
            // UseShortToken is set, giving PAX_ref|TA_token.
            EasyIntegrator.ResultsFields = new ResultsFields(EasyIntegrator)
            {
                AccountCardType = CardTypeParser.ParseS80CardType(response.CardType),
                MaskedAccount = string.IsNullOrWhiteSpace(response.BogusAccountNum) ? string.Empty : "************" + response.BogusAccountNum,
                AmountProcessed = string.IsNullOrWhiteSpace(response.ApprovedAmount) ? 0m : decimal.Parse(response.ApprovedAmount) / 100m,
                ApprovalNumberResult = string.IsNullOrWhiteSpace(response.AuthCode) ? string.Empty : response.AuthCode,
                AVSResponseCode = string.IsNullOrWhiteSpace(response.AvsResponse) ? string.Empty : response.AvsResponse,
                AVSResponseText = AvsMapper.GetAvsMessage(response.AvsResponse),
                CVVResponseCode = string.IsNullOrWhiteSpace(response.CvResponse) ? string.Empty : response.CvResponse,
                CVVResponseText = CvsMapper.GetCvsMessage(response.CvResponse),
                ResultStatus =  (response.ResultCode == "000000" || response.ResultCode == "000002") && response.ResultTxt.ToLower().Contains("approved") 
                                || response.ResultTxt.Equals("OK-PAX") || response.DuplicateTransaction,
                ResultMessage = string.IsNullOrWhiteSpace(response.Message) ? response.ResultTxt : response.Message,
                BillingName = string.IsNullOrWhiteSpace(extData.BillingName) ? CardEntryModel.CardName : extData.BillingName,
                UniqueTransID = string.IsNullOrWhiteSpace(extData.Token) || !response.UseShortToken ? 
                                response.RefNum : $"PAX_{response.RefNum}|TA_{extData.Token}",
                AccountExpiryDate = extData.ExpDate,
                AmountCashBack = extData.CashBackAmount / 100m,
                AmountBalance = extData.AmountDue / 100m,
                AmountTipped = extData.TipAmount / 100m,
                AID = extData.AID,
                TVR = extData.TVR,
                TSI = extData.TSI,
                CVMCode = extData.CVM,
                CardHolderVerificationMethod = extData.CVM.GetFriendlyCVM(),
                Signature = response.Signature,
                TransactionType = (response.IsFsa ? "Fsa" : "") + EasyIntegrator.TransFields.TransType,
                DeviceBatchNumber = response.DeviceBatchNumber,
                ComputerDateTime = computerTime,
                ComputerTimeZoneOffset = computerTimeZoneOffset,
                TerminalDateTime = terminalTime,
                Route = RouteInformation.Device.ToString(),
                MerchantId = response.MerchantId,
                TokenSaved = response.TokenSaved,
                DuplicateTransaction = response.DuplicateTransaction,
                DeviceIPAddress = response.IPAddress,
                PaxGlobalUID = response.PaxGlobalUID,
                First6Digits = response?.First6Digits
            };

            // The request total is overwritten with the approved amount, and a failed transaction
            // loses its UniqueTransID.
            EasyIntegrator.TransFields.AmountTotal = EasyIntegrator.ResultsFields.AmountProcessed;
            if (!EasyIntegrator.ResultsFields.ResultStatus) EasyIntegrator.ResultsFields.UniqueTransID = string.Empty;
            // Entry codes 1, 2, 4 and 5 map to Swiped, Contactless, Chipped and EMVFallback; every
            // other code, including 0 and 3, is reported as Keyed.
            switch (extData.EntryMethod)
            {
                case 1:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Swiped";
                    break;
                case 2:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Contactless";
                    break;
                case 4:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Chipped";
                    break;
                case 5:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "EMVFallback";
                    break;
                default:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Keyed";
                    break;
            }
            // Token overrides the entry method for token transactions, voids and tip additions;
            // the comparison uses TransactionType including any Fsa prefix, so FsaVoid is not
            // matched.
            if ((response.IsTokenTransaction || EasyIntegrator.ResultsFields.TransactionType == "Void") || EasyIntegrator.ResultsFields.TransactionType == "CreditAddTip")
                EasyIntegrator.ResultsFields.AccountEntryMethod = "Token";
            TransactionModel.TransactionSuccessful = EasyIntegrator.ResultsFields.ResultStatus;

            // Goes to ShowSignature when the device returned a signature and displays signatures,
            // or when the signature status parses as 2 or 3; otherwise to Results.
            if ((!string.IsNullOrWhiteSpace(EasyIntegrator.ResultsFields.Signature) && EasyIntegrator.TheDevice.DisplaySignature) || (int.TryParse(extData.SignatureStatusNum, out int signatureStatus) && (signatureStatus == 2 || signatureStatus == 3)))
            {
                ChangeStep(Step.ShowSignature);
            }
            else ChangeStep(Step.Results);
        }

        /// <summary>
        /// Handles Ingenico responses: success when ResponseCode is 00 or 10, the UniqueTransID is
        /// ICT plus the invoice number, and the tip comes from the request fields rather than the
        /// response.
        /// </summary>
        private void TransactionComplete(IngenicoPaymentResponse response)
        {
            _ignoreCancel = false;
            var computerTime = DateTime.UtcNow;
            var computerTimeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(computerTime).Hours;
            EasyIntegrator.ResultsFields = new ResultsFields(EasyIntegrator)
            {
                AccountCardType = CardTypeParser.GetCardType(response.CardIssuerCode, true),
                MaskedAccount = string.IsNullOrEmpty(response.CardAccount) ? string.Empty : response.CardAccount,
                AmountProcessed = string.IsNullOrWhiteSpace(response.TotalAmount) ? 0m : decimal.Parse(response.TotalAmount) / 100m,
                ApprovalNumberResult = string.IsNullOrWhiteSpace(response.ApprovalCode) ? string.Empty : response.ApprovalCode,
            ResultStatus = !string.IsNullOrEmpty(response.ResponseCode) && (response.ResponseCode.Equals("00") || response.ResponseCode.Equals("10")),
                ResultMessage = string.IsNullOrWhiteSpace(response.ResponseMessage) ? string.Empty : response.ResponseMessage,
                UniqueTransID = "ICT" + response.InvoiceNumber,
                AmountTipped = EasyIntegrator.TransFields.AmountTip,
                TransactionType = EasyIntegrator.TransFields.TransType,
                ComputerDateTime = computerTime,
                ComputerTimeZoneOffset = computerTimeZoneOffset,
                Route = RouteInformation.Device.ToString(),
                MerchantId = string.IsNullOrEmpty(response.MerchantId) ? string.Empty : response.MerchantId,
                Receipt = response.Receipt,
                BatchNumber = response.BatchNumber
            };
            EasyIntegrator.TransFields.AmountTotal = EasyIntegrator.ResultsFields.AmountProcessed;
            if (!EasyIntegrator.ResultsFields.ResultStatus) EasyIntegrator.ResultsFields.UniqueTransID = string.Empty;
            TransactionModel.TransactionSuccessful = EasyIntegrator.ResultsFields.ResultStatus;
            ChangeStep(Step.Results);
        }

        /// <summary>
        /// Handles MP200 responses, taking ResultStatus straight from the device. AuthAmount is in
        /// hundredths (1250 becomes 12.50) while TipAmount is taken as a decimal value as given;
        /// the RefNum also becomes the request's TransactionReference.
        /// </summary>
        private void TransactionComplete(Mp200PaymentResponse response)
        {
            _ignoreCancel = false;
            _deviceActive = false;
            var computerTime = DateTime.UtcNow;
            var computerTimeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(computerTime).Hours;
            EasyIntegrator.ResultsFields = new ResultsFields(EasyIntegrator)
            {
                AccountCardType = response.CardType,
                MaskedAccount = string.IsNullOrWhiteSpace(response.MaskedAccountNum) ? string.Empty : response.MaskedAccountNum,
                AmountProcessed = string.IsNullOrWhiteSpace(response.AuthAmount) ? 0m : decimal.Parse(response.AuthAmount) / 100m,
                ApprovalNumberResult = string.IsNullOrWhiteSpace(response.AuthCode) ? string.Empty : response.AuthCode,
                AVSResponseCode = string.IsNullOrWhiteSpace(response.AvsResponseCode) ? string.Empty : response.AvsResponseCode,
                AVSResponseText = string.IsNullOrWhiteSpace(response.AvsResponseText) ? string.Empty : response.AvsResponseText,
                CVVResponseCode = string.IsNullOrWhiteSpace(response.CvResponseCode) ? string.Empty : response.CvResponseCode,
                CVVResponseText = string.IsNullOrWhiteSpace(response.CvResponseText) ? string.Empty : response.CvResponseText,
                ResultStatus = response.ResultStatus,
                ResultMessage = string.IsNullOrWhiteSpace(response.ResultText) ? string.Empty : response.ResultText,
                TransactionType = EasyIntegrator.TransFields.TransType,
                ComputerDateTime = computerTime,
                ComputerTimeZoneOffset = computerTimeZoneOffset,
                Route = RouteInformation.Device.ToString(),
                AccountEntryMethod = response.CardEntryMode,
                UniqueTransID = response.RefNum,
                AmountTipped = string.IsNullOrEmpty(response.TipAmount) ? 0m : decimal.Parse(response.TipAmount)
            };
            EasyIntegrator.TransFields.AmountTotal = EasyIntegrator.ResultsFields.AmountProcessed;
            EasyIntegrator.TransFields.TransactionReference = response.RefNum;
            if (!EasyIntegrator.ResultsFields.ResultStatus) EasyIntegrator.ResultsFields.UniqueTransID = string.Empty;
            TransactionModel.TransactionSuccessful = EasyIntegrator.ResultsFields.ResultStatus;
            ChangeStep(Step.Results);
        }

        /// <summary>
        /// Handles Clover responses: success when ResultTxt contains APPROVED or equals ALREADY
        /// VOIDED. Example IDs: RefNum 77 with serial S1 and no token gives CLOVER_77|S1; with
        /// token T it gives CLOVER_77|TA_T, which SaveCard later cuts at the bar.
        /// </summary>
        private void TransactionComplete(CloverPaymentResponse response)
        {
            EasyIntegrator.ResultsFields = new ResultsFields(EasyIntegrator)
            {
                AccountCardType = CardTypeParser.ParseCloverCardType(response.CardType),
                MaskedAccount = string.IsNullOrWhiteSpace(response.Last4DigitsAccountNumber) ? string.Empty : 
                    "************" + response.Last4DigitsAccountNumber,
                AmountProcessed = string.IsNullOrWhiteSpace(response.ApprovedAmount) ? 0m : decimal.Parse(response.ApprovedAmount) / 100m,
                ApprovalNumberResult = string.IsNullOrWhiteSpace(response.AuthCode) ? string.Empty : response.AuthCode,
                AVSResponseCode = string.IsNullOrWhiteSpace(response.AvsResponse) ? string.Empty : response.AvsResponse,
                AVSResponseText = string.IsNullOrWhiteSpace(response.AvsResponse) ? string.Empty : response.AvsResponse,
                CVVResponseCode = string.IsNullOrWhiteSpace(response.CvResponse) ? string.Empty : response.CvResponse,
                CVVResponseText = CvsMapper.GetCvsMessage(response.CvResponse),
                ResultStatus = response.ResultTxt.Contains("APPROVED") || response.ResultTxt.Equals("ALREADY VOIDED"),
                ResultMessage = string.IsNullOrWhiteSpace(response.Message) ? response.ResultTxt : response.Message,
                BillingName = string.IsNullOrWhiteSpace(response.BillingName) ? string.Empty : response.BillingName,
                UniqueTransID = string.IsNullOrWhiteSpace(response.Token) ? //Token can be null if ManualEntry is disabled on Clover.
                                      "CLOVER_" + response.RefNum + "|" + response.SerialNumber : $"CLOVER_{response.RefNum}|TA_{response.Token}",
                AccountExpiryDate = string.IsNullOrWhiteSpace(response.AccountExpiryDate) ? string.Empty : response.AccountExpiryDate,
                AmountCashBack = response.CashbackAmount / 100m,
                AmountBalance = response.AmountDue / 100m,
                Signature = string.IsNullOrWhiteSpace(response.Signature) ? string.Empty : response.Signature,
                TransactionType = EasyIntegrator.TransFields.TransType,
                DeviceBatchNumber = string.IsNullOrWhiteSpace(response.DeviceBatchNumber) ? string.Empty : response.DeviceBatchNumber,
                TokenSaved = response.TokenSaved,
                DeviceIPAddress = string.IsNullOrWhiteSpace(response.IPAddress) ? string.Empty : response.IPAddress,
                Route = RouteInformation.Device.ToString(),
                AmountTipped = string.IsNullOrEmpty(response.TipAmount) ? 0m : decimal.Parse(response.TipAmount) / 100m,
                First6Digits = string.IsNullOrWhiteSpace(response.First6DigitsAccountNumber) ? string.Empty : response.First6DigitsAccountNumber,
                CloverPaymentID = string.IsNullOrWhiteSpace(response.CloverPaymentID) ? string.Empty : response.CloverPaymentID,
                AID = response.AID,
                DuplicateTransaction = response.DuplicateTransaction,
                CardHolderVerificationMethod = response.CVM
            };
            // The device serial number is recorded for the integrator whatever the result.
            EasyIntegrator.SerialNumberDeviceInfo.SerialNumber = response.SerialNumber;
            if (!EasyIntegrator.ResultsFields.ResultStatus) EasyIntegrator.ResultsFields.UniqueTransID = string.Empty;
            // Codes 1, 5 and 9 are Keyed, 2 Voice, 3 Token, 6 Chipped, 7 and 8 Contactless, 0 and
            // 4 Swiped; any other code leaves the entry method empty.
            switch (response.EntryMethod)
            {
                case 1:
                case 5:
                case 9:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Keyed";
                    break;
                case 2:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Voice";
                    break;
                case 3:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Token";
                    break;
                case 6:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Chipped";
                    break;
                case 7:
                case 8:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Contactless";
                    break;
                case 0:
                case 4:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "Swiped";
                    break;
                default:
                    EasyIntegrator.ResultsFields.AccountEntryMethod = "";
                    break;
            }
            // A token transaction reports Token whatever entry code the device gave.
            if (response.IsTokenTransaction) EasyIntegrator.ResultsFields.AccountEntryMethod = "Token";
            EasyIntegrator.TransFields.AmountTotal = EasyIntegrator.ResultsFields.AmountProcessed;
            if (!EasyIntegrator.ResultsFields.ResultStatus) EasyIntegrator.ResultsFields.UniqueTransID = string.Empty;
            TransactionModel.TransactionSuccessful = EasyIntegrator.ResultsFields.ResultStatus;
            ChangeStep(Step.Results);
        }

        /// <summary>
        /// Handles TransLink responses by updating the existing ResultsFields in place. AuthAmt is
        /// parsed as given and falls back to 0 if unparsable; success needs ErrorCode 0000. A Chip
        /// entry is the only case that triggers the EMV tag scan below.
        /// </summary>
        private void TransactionComplete(TransLinkResponse response)
        {
            _ignoreCancel = false;
            decimal.TryParse(response.AuthAmt, out decimal amountProcessed);
            var entryMethod = "";
            var needsSignature = false;
            switch (response.InputMethod)
            {
                case null:
                    break;
                case "Swiped":
                    entryMethod = "Swiped";
                    break;
                case "Manual":
                    entryMethod = "Keyed";
                    break;
                case "Chip":
                    entryMethod = "Chip";
                    needsSignature = true;
                    break;
            }

            var resultsFields = EasyIntegrator.ResultsFields;
            resultsFields.ResultMessage = (response.ResultText ?? "").Trim();
            resultsFields.Result = response.Result.Trim();
            resultsFields.ResultStatus = response.ErrorCode == "0000";
            resultsFields.AmountProcessed = amountProcessed;
            resultsFields.AccountEntryMethod = entryMethod;
            resultsFields.MaskedAccount = !string.IsNullOrWhiteSpace(response.CardNumber)
                ? $"************{response.CardNumber}"
                : "";
            resultsFields.UniqueTransID = response.RecNum;
            resultsFields.AccountCardType = CardTypeParser.ParseTransLinkCardType(response.CardType);
            resultsFields.TransactionType = TransLink.FromTranLinkCommandToTransactionType(response.Command, response.CardType);
            // Returns take the last six characters of RecNum as the approval number, so RecNum
            // must have at least six characters; other types use the Authorization field.
            resultsFields.ApprovalNumberResult = Trans.isReturn(EasyIntegrator.TransFields.TransType) ? response.RecNum.Substring(response.RecNum.Length - 6) : response.Authorization;
            resultsFields.Route = RouteInformation.Device.ToString();

            // EMV Tags
            if (needsSignature)
            {
                resultsFields.AuthorizationMode = "Issuer";
                // AID needs a capital letter and 13 digits after AID; TVR needs six digits, one
                // hex character and three digits after TVR; the amount needs three capitals, a
                // space and one character after TOTAL; ARC must be a whole line of exactly two
                // letters or digits.
                Regex aidRegex = new Regex(@"(?<=AID[ ]*)[A-Z][0-9]{13}(?=[ ]*)"),
                    tvrRegex = new Regex(@"(?<=TVR[ ]*)[0-9]{6}[0-9A-F][0-9]{3}(?=[ ]*)"),
                    amountInfoRegex = new Regex(@"(?<=TOTAL[ ]*)[A-Z]{3} .(?=[ ]*)"),
                    cvmRegex = new Regex(@"VERIFIED BY [A-Z]+"),
                    arcRegex = new Regex(@"^[0-9A-Z]{2}(?=[ ]*)$");
                // Each receipt line fills at most one field, and each field keeps its first match.
                // Example: AID X1234567890123 sets AID, and TOTAL USD $ gives USD $, stored as
                // USD$ once the spaces are removed.
                foreach (var receiptLine in response.Receipt.Select(x => x.Value))
                {
                    if (string.IsNullOrEmpty(resultsFields.AID))
                    {
                        var match = aidRegex.Match(receiptLine);
                        if (match.Success)
                        {
                            resultsFields.AID = match.Value;
                            continue;
                        }
                    }
                    if (string.IsNullOrEmpty(resultsFields.TVR))
                    {
                        var match = tvrRegex.Match(receiptLine);
                        if (match.Success)
                        {
                            resultsFields.TVR = match.Value;
                            continue;
                        }
                    }
                    if (string.IsNullOrEmpty(resultsFields.CurrencyIndicator))
                    {
                        var match = amountInfoRegex.Match(receiptLine);
                        if (match.Success)
                        {
                            resultsFields.CurrencyIndicator = match.Value.Replace(" ", "");
                            continue;
                        }
                    }
                    if (string.IsNullOrEmpty(resultsFields.CardHolderVerificationMethod))
                    {
                        var match = cvmRegex.Match(receiptLine);
                        if (match.Success)
                        {
                            resultsFields.CardHolderVerificationMethod = match.Value;
                            continue;
                        }
                    }
                    if (string.IsNullOrEmpty(resultsFields.ARC))
                    {
                        var match = arcRegex.Match(receiptLine);
                        if (match.Success)
                        {
                            resultsFields.ARC = match.Value;
                        }
                    }
                }
            }

            TransactionModel.TransactionSuccessful = EasyIntegrator.ResultsFields.ResultStatus;
            // Results is shown only when no signature is needed or the transaction is not credit;
            // a credit that needs a signature leaves the step unchanged here.
            if (!EasyIntegrator.NeedSignature() || !(Trans.isCredit(EasyIntegrator.ResultsFields.TransactionType)))
                ChangeStep(Step.Results);
        }

        /// <summary>
        /// Logs the software cancel and then follows the normal Cancel rules.
        /// </summary>
        private void SoftwareCancel()
        {
            MessageBus.Send(new LogMessage { Text = "------ SOFTWARE CANCEL ------" });
            Cancel();
        }

        /// <summary>
        /// Used while the device was never started, so nothing is sent to it; the result becomes
        /// Cancelled with no signature and the screen goes to Results.
        /// </summary>
        private void ManualEntryDefaultCancel()
        {
            MessageBus.Send(new LogMessage { Text = "Manual Entry Default Cancel clicked." });
            CancelCommand = null;
            ProcessCommand = null;
            ForceRunDispatcher();
            EasyIntegrator.ResultsFields.ResultMessage = "Cancelled";
            EasyIntegrator.ResultsFields.Signature = string.Empty;
            ChangeStep(Step.Results);
        }

        /// <summary>
        /// Dropped while a keyed transaction is being submitted. With the device active it
        /// publishes SoftwareCancel only if software cancel is allowed, marks the transaction
        /// unsuccessful, waits 2 seconds on PAX, and leaves the step for the device response
        /// handler to change.
        /// </summary>
        private void Cancel()
        {
            if (_ignoreCancel)
            {
                MessageBus.Send(new LogMessage { Text = "Cancel ignored. Already processing on device."});
                return;
            }
            
            MessageBus.Send(new LogMessage { Text = "Cancel button clicked." });

            CancelCommand = null;
            ProcessCommand = null;
            Dispatcher.BeginInvoke((Action) (() => SubRegressCommands.Clear()));
            ForceRunDispatcher();
            if (_deviceActive)
            {
                if (!EasyIntegrator.AllowSoftwareCancel) return;
                // The device is still active, ie. waiting for the customer to do something.
                // Send a Cancel
                MessageBus.Send(new SoftwareCancel());
                TransactionModel.TransactionSuccessful = false;
                if (!EasyIntegrator.AllowSoftwareCancel) return;
                if (_isPax) Thread.Sleep(millisecondsTimeout: 2000);
            }
            else
            {
                if(_isPax && ((IPax) EasyIntegrator.TheDevice).WaitingForResult()) return; // Can't cancel it yet. Do not show results or move ahead.
                EasyIntegrator.ResultsFields.ResultMessage = "Cancelled"; // For purposes of showing results screen.
                EasyIntegrator.ResultsFields.Signature = string.Empty;
                ChangeStep(Step.Results); // device has already returned a results message, so no need for a cancel sent to it.
            }
        }

        /// <summary>
        /// Does nothing unless software cancel is allowed. A pending Clover verification is
        /// answered through the device; otherwise the device is told to cancel, the signature
        /// cleared and Results shown.
        /// </summary>
        private void SkipSignature()
        {
            if (!EasyIntegrator.AllowSoftwareCancel) return;

            _signatureSkipped = true;
            if (VerifySignatureRequest != null)
            {
                SkipSignature(VerifySignatureRequest);
            }
            else
            {
                MessageBus.Send(new SoftwareCancel());
                _deviceActive = false;
                if (_isPax) Thread.Sleep(millisecondsTimeout: 2000);
                EasyIntegrator.ResultsFields.Signature = string.Empty;
                ChangeStep(Step.Results);
            }
        }

        /// <summary>
        /// A Clover skip is sent as an accept with the device's SkipSignature flag set; Redo and
        /// Accept are disabled while the device handles it.
        /// </summary>
        private void SkipSignature(object verifySignatureRequest)
        {
            RedoButtonEnabled = false;
            AcceptButtonEnabled = false;
            ((IClover) EasyIntegrator.TheDevice).SkipSignature = true;
            ((IClover) EasyIntegrator.TheDevice).AcceptSignature(verifySignatureRequest);
        }

        /// <summary>
        /// The Close command only closes the screen; EasyIntegrator.ResultsFields is left as it is.
        /// </summary>
        private void Close()
        {
            TryCloseScreen();
        }

        /// <summary>
        /// For Clover verification the request is rejected on the device. Otherwise the signature
        /// is cleared and requested again in the background; a failed request flags a redo, and the
        /// screen returns to ShowSignature when the device displays signatures or a redo is needed,
        /// else Results.
        /// </summary>
        private void RedoSignature()
        {
            if (VerifySignatureRequest != null)
            {
                RedoSignature(VerifySignatureRequest);
            }
            else
            {
                EasyIntegrator.ResultsFields.Signature = string.Empty;
                ChangeStep(Step.GetSignature);
                InBackground(() =>
                {
                    if (!EasyIntegrator.TheDevice.RequestSignature()) _shouldRedoSignature = true;
                    if (EasyIntegrator.TheDevice.DisplaySignature || _shouldRedoSignature) ChangeStep(Step.ShowSignature);
                    else ChangeStep(Step.Results);
                });
            }
        }

        /// <summary>
        /// Cancel and Accept are disabled while the Clover device handles the rejection.
        /// </summary>
        private void RedoSignature(object verifySignatureRequest)
        {
            CancelButtonEnabled = false;
            AcceptButtonEnabled = false;
            ((IClover)EasyIntegrator.TheDevice).RejectSignature(verifySignatureRequest);
        }

        /// <summary>
        /// Without a Clover verification request, accepting simply moves on to Results.
        /// </summary>
        private void AcceptSignature()
        {
            if (VerifySignatureRequest != null)
            {
                AcceptSignature(VerifySignatureRequest);
            }
            else ChangeStep(Step.Results);
        }

        /// <summary>
        /// Cancel and Redo are disabled while the Clover device handles the acceptance.
        /// </summary>
        private void AcceptSignature(object verifySignatureRequest)
        {
            CancelButtonEnabled = false;
            RedoButtonEnabled = false;
            ((IClover) EasyIntegrator.TheDevice).AcceptSignature(verifySignatureRequest);
        }

        /// <summary>
        /// Hides the Manual Entry button for good, passes the Mt30S skip-signature choice to the
        /// device, and locks the form before validating. Valid input is copied into TransFields and
        /// sent to EmergePay or the device; invalid input shows every error and returns to
        /// WaitingForInput.
        /// </summary>
        private void ProcessManualEntry()
        {
            _showManualButton = false;
            if (_isPax)
            {
                if (EasyIntegrator.TheDevice is IEmv device && EasyIntegrator.TheSelectedPinPad == SelectedPINPad.Mt30S)
                    device.SkipSignature = CardEntryModel.SkipSignature;
            }
            ChangeStep(Step.ProcessManual);
            ForceRunDispatcher();
            var errors = _cardValidator.Validate(CardEntryModel).ToList();
            if (!errors.Any())
            {
                // From here Cancel clicks are ignored until a response handler clears the flag.
                _ignoreCancel = true;

                var transFields = EasyIntegrator.TransFields;
                transFields.AccountData = CardEntryModel.CardNumber;
                transFields.AccountExpirationDate = CardEntryModel.ExpirationDate;
                transFields.CVVNumber = CardEntryModel.CvvCode;
                transFields.BillingStreetAddress = CardEntryModel.Address;
                transFields.BillingName = CardEntryModel.CardName;
                transFields.BillingZip = CardEntryModel.ZipCode;
                MessageBus.Send(new IsManualEntry() { isManualEntry = true });
                
                // Only CreditForce carries the keyed voice authorization code as the approval
                // number.
                if (EasyIntegrator.TransFields.TransType == "CreditForce") transFields.ApprovalNumber = CardEntryModel.AuthCode;

                if (EasyIntegrator.ConfigFields.UseLevel2)
                {
                    EasyIntegrator.TransFields.Level2CustomerCode = TaxModel.CustomerCode;
                    EasyIntegrator.TransFields.Level2OrderNumber = TaxModel.OrderNumber;
                    // An unparsable tax amount is sent as 0.
                    decimal.TryParse(TaxModel.TaxAmount, out decimal tax);
                    EasyIntegrator.TransFields.Level2Tax = tax;
                }

                Dispatch(SubRegressCommands.Clear);

                if (EasyIntegrator.ConfigFields.UseEmergepayForManualTransactions)
                {
                    // The EmergePay result is shown through the parameterless TransactionComplete
                    // once the background task finishes.
                    Task<bool> t = InBackground<bool>(EasyIntegrator.ProcessItOnEmergePay);
                    t.ContinueWith(_ => TransactionComplete());
                }
                else
                {
                    // prevent tip modify screen for manual card entry
                    EasyIntegrator.ConfigFields.AllowModifyTip = false;
                    // The result arrives later as a device response message; with AllowModifyTip
                    // now false, CanCancelOnDevice on PAX depends only on the ReadyForCardInput
                    // status.
                    InBackground(EasyIntegrator.TheDevice.DoTransaction);
                }
            }
            else
            {
                MessageBus.Send(new ShowAlertMessage { Message = string.Join("\n", errors) });
                // Returning to WaitingForInput reruns SetupForInput, which rebuilds the commands;
                // editing is re-enabled here as well.
                ChangeStep(Step.WaitingForInput);
                CanEditOnInputControl = true;
            }
        }

        /// <summary>
        /// Requires a voice authorization code when the box is checked. It forces Processing to
        /// rerun through Initializing, fixes the type as CreditForce with the keyed code, and
        /// either submits keyed card data or, after a second, starts the device.
        /// </summary>
        private void Process()
        {
            if (CardEntryModel.IsVoiceAuth && string.IsNullOrWhiteSpace(CardEntryModel.AuthCode))
            {
                MessageBus.Send(new ShowAlertMessage { Message = "Please enter Voice Authorization code." });
                return;
            }

            ChangeStep(Step.Initializing);
            ChangeStep(Step.Processing);
            EasyIntegrator.TransFields.TransType = "CreditForce";
            EasyIntegrator.TransFields.ApprovalNumber = CardEntryModel.AuthCode;
            
            if (!string.IsNullOrEmpty(CardEntryModel.CardNumber))
            {
                ProcessManualEntry();
            }
            else
            {
                Thread.Sleep(1000);
                // TransType is CreditForce at this point, so the device starts on every pad except
                // Clover, where it is only prepared.
                Dispatch(() =>
                    SetupDevice(startTransaction: !EasyIntegrator.TransFields.TransType.Equals("CreditForce") ||
                                                  EasyIntegrator.TheSelectedPinPad != SelectedPINPad.Clover));
            }
        }

        /// <summary>
        /// Any earlier verification request is dropped; unless the signature was skipped, a Clover
        /// capture stores its new request and the screen shows the signature.
        /// </summary>
        private void SignatureCaptured(SignatureCaptured signatureInfo)
        {
            VerifySignatureRequest = null;
            if (!_signatureSkipped)
            {
                if (EasyIntegrator.TheDevice.IsClover() && signatureInfo.VerifySignatureRequest != null)
                    VerifySignatureRequest = (VerifySignatureRequest) signatureInfo.VerifySignatureRequest;
                ChangeStep(Step.ShowSignature);
            }
        }

        private void SignatureStarted(SignatureStarted signatureStarted)
        {
            ChangeStep(Step.GetSignature);
        }

        /// <summary>
        /// Initializing is the default value, so the first ChangeStep to any other step always runs
        /// its setup.
        /// </summary>
        private enum Step
        {
            Initializing,
            WaitingForInput,
            ProcessManual,
            Processing,
            GetSignature,
            ShowSignature,
            Results
        }

        #region Private Properties
        private AmountModel _amountModel;
        private ResultsModel _resultsModel;
        private CardEntryModel _cardEntryModel;
        private SignatureModel _signatureModel;
        private VerifySignatureRequest _verifySignatureRequest;
        /// <summary>
        /// Validates the keyed card model in ProcessManualEntry; each error it returns becomes one
        /// line of the alert.
        /// </summary>
        private readonly IValidator<CardEntryModel> _cardValidator;
        #endregion
    }
}
