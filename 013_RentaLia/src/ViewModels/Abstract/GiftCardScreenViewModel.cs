/*
 * Base class for gift card payment screens, built on CardScreenViewModel. It shows the amount and
 * hides skip-signature. On construction it either shows a waiting label or, for EMV devices that
 * allow it, adds a Manual Entry button after a delay. Manual Entry aborts the current device
 * operation, polls the device for up to about 20 seconds until it stops waiting, then enables
 * keyed input with Clear, Cancel and Process commands. Keyed and swiped paths fill TransFields,
 * run ProcessGift on a background task and move to the Results step when it finishes or throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using GalaSoft.MvvmLight.Command;
using IOC;
using Messaging;
using Messaging.Messages;

namespace RentaLia.ViewModels.Abstract
{
    public abstract class GiftCardScreenViewModel : CardScreenViewModel
    {
        /// <summary>
        /// Set once the Manual Entry button is pressed and never cleared in this class;
        /// SetCancelCommand reads it nine seconds after setup to decide whether to show Cancel.
        /// </summary>
        private bool _manualEntryClicked;

        protected GiftCardScreenViewModel(IEasyIntegrator easyIntegrator, CardEntryModel cardEntryModel, Level2TaxModel taxModel, ResultsModel resultsModel, AmountModel amountModel,
            SignatureModel signatureModel, TransactionModel transactionModel)
            : base(easyIntegrator, cardEntryModel, taxModel, resultsModel, amountModel, signatureModel, transactionModel)
        {
            AmountModel.ShowAmount = true;
            // When a ReactivateOnPaxDeviceGiftError message arrives, the device transaction is
            // restarted on a background task two seconds later.
            MessageBus.Receive<ReactivateOnPaxDeviceGiftError>(this, _ =>
            {
                InBackgroundWithDelay(() =>
                {
                    EasyIntegrator.TheDevice.DoTransaction();
                }, new TimeSpan(0, 0, 2));
            });
            cardEntryModel.ShowSkipSignature = false;
            DisplayManualEnterBtn();
        }

        private void SetUpManualEntryButton()
        {
            // Posted to the dispatcher. The try covers only adding the command, so an exception
            // there is logged rather than rethrown; exceptions raised later inside the click
            // handler are not caught here.
            Dispatch(() =>
            {
                try
                {
                    // The button's handler runs from the dispatcher, so the wait loop below runs
                    // on a background task to keep that thread free.
                    SubRegressCommands.Add("Manual Entry",
                        new RelayCommand(() =>
                        {
                            // Clears the sub-commands, including Manual Entry itself, so the
                            // button is removed once pressed.
                            Dispatch(SubRegressCommands.Clear);
                            CanEditOnInputControl = true;
                            _manualEntryClicked = true;
                            MessageBus.Send(new LogMessage { Text = "Manual Entry button clicked." });
                            // AbortCurrent asks the running device operation to stop; the
                            // background loop below waits for the device to finish.
                            MessageBus.Send(new AbortCurrent());
                            InBackground(() =>
                            {
                            // The cast holds because the button is only set up when TheDevice was
                            // an IEmv. WaitingForResult is polled once a second, with up to 20
                            // sleeps. If the device is still busy after that, the task returns
                            // without enabling input or adding any commands.
                            var waitCounter = 20;
                            var isProcessing = ((IEmv)EasyIntegrator.TheDevice).WaitingForResult();
                            while (waitCounter >= 1 && isProcessing)
                            {
                                System.Threading.Thread.Sleep(1000);
                                waitCounter--;
                                isProcessing = ((IEmv)EasyIntegrator.TheDevice).WaitingForResult();
                            }
                            if (isProcessing)
                            {
                                return;
                            }
                            MessageBus.Send(new UpdateProgressLabel { Text = "Manual Entry: Waiting for Cashier", IsWaitingMessage = true });
                            DisableCardEntryInput(false);
                            // Clover devices must also have their own transaction cancelled before
                            // keyed entry can proceed.
                            if (EasyIntegrator.TheDevice.IsClover())
                            {
                                ((IClover)EasyIntegrator.TheDevice).CancelTransactionToAllowManualEntry();
                            }
                            Dispatch(() =>
                            {
                                SubRegressCommands.Add("Clear", new RelayCommand(() =>
                                {
                                    MessageBus.Send(new ClearForm());
                                    CardEntryModel.ShowSkipSignature = false;
                                }, false));
                            });

                            // Cancel and Process are offered only while input is editable and
                            // ResultsFields.ResultStatus is still false, so a result that arrived
                            // during the wait does not get a Process button.
                            if (CanEditOnInputControl && !EasyIntegrator.ResultsFields.ResultStatus)
                            {
                                CancelCommand = new RelayCommand(() => new CancelTransaction().SendMessage(), false);
                                ProcessCommand = new RelayCommand(() =>
                                {
                                    MessageBus.Send(new LogMessage { Text = "Process button clicked." });
                                    // Both commands are nulled and the dispatcher is pumped so the
                                    // buttons disappear before TryProcessing runs; ResultStatus is
                                    // checked again because a result may have arrived in the
                                    // meantime.
                                    ProcessCommand = null;
                                    CancelCommand = null;
                                    ForceRunDispatcher();
                                    if (!EasyIntegrator.ResultsFields.ResultStatus)
                                    {
                                        TryProcessing();
                                    }
                                }, false);

                                // Resetting to false first makes the set to true a real change
                                // even when the flag was already true, so the focus binding sees
                                // it.
                                CardEntryModel.CardNumberFocus = false;
                                CardEntryModel.CardNumberFocus = true;

                            }
                            });
                        }, false));
                }
                catch (Exception ex)
                {
                    new LogMessage { Text = ex.Message }.SendMessage();
                }
            });
        }
        
        protected override void SetControlToCardEntryView()
        {
            InputControl = Kernel.Container.GetInstance<IGiftCardEntryView>();
        }

        protected override void SetupForProcessing()
        {
            base.SetupForProcessing();
            // Base setup runs first; Cancel is then hidden for gift processing.
            CancelCommand = null;
        }

        /// <summary>
        /// Returns true only when validation passed and processing has started; Process runs in the
        /// background, so this method returns before the transaction completes.
        /// </summary>
        protected override bool SetupManualProcessing()
        {
            var setupStatus = false;
            if (ValidateCardEntry())
            {
                EasyIntegrator.TransFields.AccountData = CardEntryModel.CardData;
                var processTask = InBackground(Process);
                // task.Result rethrows any exception from Process wrapped in an
                // AggregateException, and ProcessingComplete may throw as well; in either case the
                // screen still moves to Results.
                processTask.ContinueWith(task =>
                {   
                    try
                    {
                        ProcessingComplete(task.Result);
                    }
                    catch (Exception)
                    {
                        ChangeStep(Step.Results, true);
                    }
                });

                setupStatus = true;
            }
            return setupStatus;
        }

        protected override bool SetupSwipeProcessing()
        {
            var setupStatus = false;
            var swipe = CardEntryModel.CardData;
            // Empty swipe data shows an alert and returns false without starting processing.
            if (string.IsNullOrWhiteSpace(swipe))
            {
                MessageBus.Send(new ShowAlertMessage { Message = Strings.PleaseSwipeCard });
            }
            else
            {
                MessageBus.Send(new UpdateProgressLabel { Text = "Processing", IsWaitingMessage = true });
                EasyIntegrator.Swipe = swipe;
                ITransFields transFields = EasyIntegrator.TransFields;
                transFields.Level2CustomerCode = TaxModel.CustomerCode;
                transFields.Level2OrderNumber = TaxModel.OrderNumber;
                transFields.AccountData = swipe;

                decimal outValue;
                // A TaxAmount that doesn't parse leaves outValue at 0, so Level2Tax becomes 0
                // rather than failing; for example "abc" gives 0 and "1.50" gives 1.50 under the
                // current culture.
                decimal.TryParse(TaxModel.TaxAmount, out outValue);
                transFields.Level2Tax = outValue;
                var processTask = InBackground(Process);
                processTask.ContinueWith(task =>
                {
                    try
                    {
                        ProcessingComplete(task.Result);
                    }
                    catch (Exception)
                    {
                        ChangeStep(Step.Results, true);
                    }
                });
				
                setupStatus = true;
            }
            return setupStatus;
        }

        /// <summary>
        /// Returns true whenever ProcessGift doesn't throw, and the outcome is read later from
        /// ResultsFields. With LegacyGiftToggle set, the XML request for the current TransType is
        /// also fetched and its return value discarded.
        /// </summary>
        protected override bool Process()
        {
            EasyIntegrator.ProcessGift();
            if (EasyIntegrator.CommunicationFields.LegacyGiftToggle)
                EasyIntegrator.GetXmlRequest(EasyIntegrator.TransFields.TransType);
            return true;
        }

        protected override void ProcessingComplete(bool success)
        {
            TransactionModel.TransactionSuccessful = success;
            // AbortCurrent is sent after the switch to Results, to stop any device operation that
            // is still pending.
            ChangeStep(Step.Results, true);
            MessageBus.Send(new AbortCurrent());
        }

        protected override void MapResultsFieldsToScreen()
        {
            base.MapResultsFieldsToScreen();
            var fields = EasyIntegrator.ResultsFields;
            ResultsModel.Balance = string.Format(@"${0}", fields.AmountBalance.FormatAsAmount());
        }

        /// <summary>
        /// Only an empty card number is reported, and only as a required field; messages is left
        /// untouched.
        /// </summary>
        protected override void CheckManualCardValidity(IList<string> messages, IList<string> requiredFields)
        {
            var cardNumber = CardEntryModel.CardData;
            if (string.IsNullOrWhiteSpace(cardNumber))
            {
                requiredFields.Add("Card Number");
            }
        }

        private void DisplayManualEnterBtn()
        {
            // Without a device, neither a progress label nor the button is set up.
            if (EasyIntegrator.TheDevice == null)
            {
                return;
            }

            var emvDevice = EasyIntegrator.TheDevice as IEmv;
            // manualEntry means the device starts in manual mode: an EMV device with
            // DefaultToManual, a non-void transaction and a nonzero ScreenNumber. In that case the
            // label reads Manual Entry and no button is added.
            var manualEntry = emvDevice != null
                              && emvDevice.DefaultToManual
                              && !EasyIntegrator.TransFields.TransType.isVoid()
                              && EasyIntegrator.ConfigFields.ScreenNumber != 0;

            // The button additionally needs a pinpad other than Vx820 and an EMV device that
            // allows manual entry. The check below also excludes CreditAddTip, debit and
            // CreditForce.
            var allowManualEntry = EasyIntegrator.TheSelectedPinPad != SelectedPINPad.Vx820 &&
                                   emvDevice != null && emvDevice.AllowManualEntry;

            MessageBus.Send(!manualEntry ?
                new UpdateProgressLabel { Text = "Connecting to Terminal", IsWaitingMessage = true }
            : new UpdateProgressLabel { Text = "Manual Entry: Waiting for Cashier", IsWaitingMessage = true });

            if (!manualEntry
                && allowManualEntry
                && EasyIntegrator.TransFields.TransType != "CreditAddTip"
                && !EasyIntegrator.TransFields.TransType.isDebit()
                && EasyIntegrator.TransFields.TransType != "CreditForce")
            {
                InBackground(() =>
                {
                    SubRegressCommands.Remove("Clear");
                    HideCancelProcessBtns();
                    DisableCardEntryInput(true);
                    // Runs on a background task so the constructor doesn't block; non-Clover
                    // devices wait two seconds before Cancel and the button are set up.
                    if (!EasyIntegrator.TheDevice.IsClover()) System.Threading.Thread.Sleep(2000);
                    SetCancelCommand();
                    SetUpManualEntryButton();
                });
            }
        }

        private void HideCancelProcessBtns()
        {
            ProcessCommand = null;
            CancelCommand = null;
        }

        private void SetCancelCommand()
        {
            // Checked once, nine seconds later: Cancel is shown only if Manual Entry was pressed
            // and results aren't showing; otherwise nothing happens and the check isn't retried.
            InBackgroundWithDelay(() =>
            {
                if (ShowingResults || !_manualEntryClicked)
                {
                    return;
                }
                CancelCommand = new RelayCommand(() => MessageBus.Send(new CancelTransaction()), false);
                ForceRunDispatcher();
            }, new TimeSpan(0, 0, 9));
        }
    }
}
