/*
 * A WPF screen view model that adds a saved card or ACH payment method to the current customer
 * through the EasyIntegrator and, on disposal, writes the customer's default method back into the
 * integrator's result fields. The constructor stores the injected models, reads the configured
 * pinpad to set the device-ignore flag, picks the input view from the transaction's payment type
 * and registers message-bus handlers. AddPayment routes to the ACH or credit path by PaymentType.
 * Each path switches to the SavingPayment step, which removes commands and editing, then validates
 * and saves the method. It then reloads the customer to find the new method, records it in
 * PaymentsModel as the default, restores the integrator fields it changed and returns to the
 * AddingPayment step. A PropertyChanged subscription on TransactionModel swaps the input view when
 * the payment type changes, and Dispose removes it.
 */
using System;
using System.Linq;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Threading;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.Interfaces.Utilities;
using RentaLia.ViewModels.Abstract;
using RentaLia.Validation;
using GalaSoft.MvvmLight.CommandWpf;
using IOC;
using Messaging;
using Messaging.Messages;
using SimpleInjector.Lifestyles;

namespace RentaLia.ViewModels
{
    public class UpdatePaymentsViewModel : BritetecScreenViewModel, IUpdatePaymentsViewModel
    {
        private readonly IValidator<CardEntryModel> _cardEntryValidator;
        private readonly IValidator<AchEntryModel> _achEntryValidator;
        /// <summary>
        /// Set once in the constructor from the configured pinpad name; AddCreditPayment forces
        /// IgnoreDevice true while authorizing and ends by putting the integrator back to this
        /// value.
        /// </summary>
        private readonly bool _ignoreDevice;
        /// <summary>
        /// Becomes true after the first successful add and is never reset, so a later failed
        /// attempt does not undo it; SetResultFields reads it for the AddCreditPayment transaction
        /// type.
        /// </summary>
        private bool _paymentAdded;
        private ResultsModel _resultsModel;
        private Level2TaxModel _taxModel;
        private AchEntryModel _achModel;
        private CustomerInfoModel _customerModel;
        private SavedPaymentsModel _paymentsModel;
        private CardEntryModel _cardEntryModel;

        /// <summary>
        /// AddingPayment turns on editing and wires the commands; SavingPayment strips them while a
        /// save is in progress so the user cannot trigger a second save.
        /// </summary>
        private enum Step
        {
            AddingPayment,
            SavingPayment
        }

        /// <summary>
        /// The model properties share one pattern: the Equals check skips the change notification
        /// when the same value is assigned, and the private setter means they are only assigned in
        /// the constructor.
        /// </summary>
        public ResultsModel ResultsModel
        {
            get => _resultsModel;
            private set
            {
                if (Equals(_resultsModel, value)) return;
                _resultsModel = value;
                OnPropertyChanged(nameof(ResultsModel));
            }
        }

        public Level2TaxModel TaxModel
        {
            get => _taxModel;
            private set
            {
                if (Equals(_taxModel, value)) return;
                _taxModel = value;
                OnPropertyChanged(nameof(TaxModel));
            }
        }

        public AchEntryModel AchModel
        {
            get => _achModel;
            private set
            {
                if (Equals(_achModel, value)) return;
                _achModel = value;
                OnPropertyChanged(nameof(AchModel));
            }
        }

        public CustomerInfoModel CustomerModel
        {
            get => _customerModel;
            private set
            {
                if (Equals(_customerModel, value)) return;
                _customerModel = value;
                OnPropertyChanged(nameof(CustomerModel));
            }
        }

        public SavedPaymentsModel PaymentsModel
        {
            get => _paymentsModel;
            private set
            {
                if (Equals(_paymentsModel, value)) return;
                _paymentsModel = value;
                OnPropertyChanged(nameof(PaymentsModel));
            }
        }

        public CardEntryModel CardEntryModel
        {
            get => _cardEntryModel;
            private set
            {
                if (Equals(_cardEntryModel, value)) return;
                _cardEntryModel = value;
                OnPropertyChanged(nameof(CardEntryModel));
            }
        }

        public UpdatePaymentsViewModel(IEasyIntegrator easyIntegrator, ResultsModel resultModel, Level2TaxModel taxModel,
            SavedPaymentsModel paymentsModel, CustomerInfoModel customerModel, AchEntryModel achModel,
            CardEntryModel cardEntryModel, TransactionModel transactionModel, IValidator<CardEntryModel> cardEntryValidator,
            IValidator<AchEntryModel> achEntryValidator)  :base(easyIntegrator, transactionModel, Dispatcher.CurrentDispatcher)
        {
            ResultsModel = resultModel;
            TaxModel = taxModel;
            AchModel = achModel;
            CardEntryModel = cardEntryModel;
            CustomerModel = customerModel;
            PaymentsModel = paymentsModel;
            // An empty subtitle is shown unless recurring billing is enabled in the integrator's
            // configuration.
            Subtitle = easyIntegrator.ConfigFields.Recurring ? "Recurring Enabled" : "";
            // Dispose removes this handler; without that the transaction model would keep calling
            // into a disposed screen.
            TransactionModel.PropertyChanged += TransactionModelOnPropertyChanged;

            // Walks Devices, then Pinpads, then the SelectedDevice field of the integrator's
            // parameter document. The match is case-insensitive for both names, so a device named
            // "Translink-X" lowers to "translink-x" and sets the flag to true.
            var Devices = StaticMethods.GetElement(EasyIntegrator.DocParams.DocumentElement, "Devices");
            var Pinpads = StaticMethods.GetElement(Devices, "Pinpads");
            var documentpinpad = StaticMethods.GetField(Pinpads, "SelectedDevice");
            _ignoreDevice = documentpinpad.ToUpper().Contains("S80") || documentpinpad.ToLower().Contains("translink");
            _cardEntryValidator = cardEntryValidator;
            _achEntryValidator = achEntryValidator;
            // Step setup is queued on the dispatcher, but the payment type is applied inline so
            // InputControl already holds a view when construction ends. A null PaymentType becomes
            // the enum default, which shows a view only if that default is ACH or Credit.
            ChangeStep(Step.AddingPayment, true);
            ChangePaymentType(TransactionModel.PaymentType.GetValueOrDefault(), false);

            // Only the UpdatePayments transaction shows the grid of existing payment methods
            // beside the entry form.
            if (EasyIntegrator.TransFields.TransType.Equals("UpdatePayments"))
            {
                SummaryControl = Kernel.Container.GetInstance<IPaymentMethodsGridView>();
            }

            OptionInfoControl = Kernel.Container.GetInstance<ICustomerInfoView>();
            // On shutdown the transaction is cancelled first and the screen is then closed.
            MessageBus.Receive<Shutdown>(this, _ =>
            {
                MessageBus.Send(new CancelTransaction());
                TryCloseScreen();
            });

            // A process click does not save; it only moves focus to the next input.
            MessageBus.Receive<ClickProcess>(this, _ =>
            {
                TryMoveNextFocus();
            });
            TryActivateWindow();
        }

        /// <summary>
        /// Holds SilentDevice true for the whole add and sets it false afterwards. Only a
        /// successful add marks the payment as added and sets WindowResult to true, so a failure
        /// leaves an earlier success recorded.
        /// </summary>
        private bool AddPayment()
        {
            EasyIntegrator.SilentDevice = true;
            var result = TransactionModel.PaymentType is PaymentType.ACH ? AddAchPayment() : AddCreditPayment();
            EasyIntegrator.SilentDevice = false;
            if (result)
            {
                _paymentAdded = true;
                WindowResult = _paymentAdded;
            }
            return result;
        }

        public override void Dispose()
        {
            // Result fields are written before the base disposal runs and before the handler is
            // detached.
            SetResultFields();
            base.Dispose();
            TransactionModel.PropertyChanged -= TransactionModelOnPropertyChanged;
        }

        /// <summary>
        /// Copies the default payment method into the integrator's customer and result fields. This
        /// runs only when a customer object is loaded, and for the AddCreditPayment type only when
        /// a payment was actually added. A cancelled AddCreditPayment screen therefore leaves the
        /// results untouched.
        /// </summary>
        private void SetResultFields()
        {
            // in specialized case, the transaction has more than one path effectively so don't set these fields if no payment added.
            // edge case, but there you go.
            if (EasyIntegrator.Customer.CustomerObject != null && (_paymentAdded || !EasyIntegrator.TransFields.TransType.Equals("AddCreditPayment")))
            {
                var thePayment = PaymentsModel.DefaultPaymentMethod;
                string PaymentID,BillingName,AccountExpiryDate,AccountCardType,MaskedAccount;
                if (thePayment != null)
                {
                    PaymentID = thePayment.MethodID;
                    BillingName = thePayment.MethodName;
                    // Expects CardExpiration to have at least seven characters, such as "2027-08".
                    // Characters 5 and 6 give the month and characters 2 and 3 give the year, so
                    // the example becomes "0827".
                    AccountExpiryDate = string.IsNullOrWhiteSpace(thePayment.CardExpiration) ? string.Empty : $"{thePayment.CardExpiration.Substring(5, 2)}{thePayment.CardExpiration.Substring(2, 2)}";
                    var bin = thePayment.CardNumber == null ? string.Empty : thePayment.CardNumber.Substring(0, 6);
                    // A filled Account means a checking method and yields "CK". Otherwise a
                    // numeric six-digit card prefix is mapped to a card type, and failing that the
                    // stored CardType text is parsed.
                    AccountCardType = !string.IsNullOrWhiteSpace(thePayment.Account) ? "CK" : StaticMethods.IsNumeric(bin) ? bin.GetCardType(true) : thePayment.CardType.ParseUsaEpayCardType();
                    MaskedAccount = !string.IsNullOrWhiteSpace(thePayment.Account) ? thePayment.Account.MaskAccount() : thePayment.CardNumber.MaskAccount();
                }
                else
                {
                    // With no default method, the fields are still written as empty strings so
                    // earlier values do not carry over into the results.
                    PaymentID = string.Empty;
                    BillingName = string.Empty;
                    AccountExpiryDate = string.Empty;
                    AccountCardType = string.Empty;
                    MaskedAccount = string.Empty;
                }

                EasyIntegrator.Customer.PaymentID = PaymentID;
                var results = EasyIntegrator.ResultsFields;
                results.BillingName = BillingName;
                // Every amount is zeroed because this screen stores payment methods and takes no
                // charge.
                results.AmountBill = 0;
                results.AmountBalance = 0;
                results.AmountProcessed = 0;
                results.AmountFee = 0;
                results.AccountExpiryDate = AccountExpiryDate;
                results.AccountCardType = AccountCardType;
                results.MaskedAccount = MaskedAccount;
            }
        }

        /// <summary>
        /// Only PaymentType changes are handled; the view swap is dispatched because the change can
        /// arrive during another update.
        /// </summary>
        private void TransactionModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(TransactionModel.PaymentType):
                    ChangePaymentType(TransactionModel.PaymentType.GetValueOrDefault());
                    break;
            }
        }

        /// <summary>
        /// With dispatch true the setup is queued at Normal priority and runs later; with false it
        /// runs at once. A step with no mapped action does nothing.
        /// </summary>
        private void ChangeStep(Step step, bool dispatch = true)
        {
            Action action = null;
            switch (step)
            {
                case Step.AddingPayment:
                    action = SetupAddingPayment;
                    break;
                case Step.SavingPayment:
                    action = SetupSavingPayment;
                    break;
            }

            if (action != null)
            {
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

        private void SetupAddingPayment()
        {
            CanEditOnInputControl = true;
            // Setting the focus flag to false and then true makes it change even when it was
            // already true, so the bound focus logic runs again.
            CardEntryModel.CardNumberFocus = false;
            CardEntryModel.CardNumberFocus = true;
            SubRegressCommands.Clear();
            // The Clear command sends the clear message that matches the current payment type, and
            // it refocuses the card number only for credit.
            SubRegressCommands.Add("Clear", new RelayCommand(() =>
            {
                if (TransactionModel.PaymentType is PaymentType.Credit)
                {
                    MessageBus.Send(new ClearCreditForm());
                    CardEntryModel.CardNumberFocus = false;
                    CardEntryModel.CardNumberFocus = true;
                }
                else
                {
                    MessageBus.Send(new ClearAchForm());
                }
            }, false));

            // UpdatePayments keeps the screen open after each Add so several methods can be added.
            // The other types get Save, which closes the screen only when the add succeeds, and
            // Cancel.
            if (EasyIntegrator.TransFields.TransType.Equals("UpdatePayments"))
            {
                CloseCommand = new RelayCommand(TryCloseScreen,false);
                SubActionCommands.Clear();
                SubActionCommands.Add("Add", new RelayCommand(() => AddPayment(),false));
            }
            else
            {
                CancelCommand = new RelayCommand(TryCloseScreen, false);
                SaveCommand = new RelayCommand(() =>
                {
                    var result = AddPayment();
                    if (result) TryCloseScreen();
                },false);
            }
        }

        private void SetupSavingPayment()
        {
            // Nulling the commands and clearing both command lists removes every button while the
            // save runs; SetupAddingPayment rebuilds them afterwards.
            CanEditOnInputControl = false;
            CloseCommand = null;
            SaveCommand = null;
            CancelCommand = null;
            SubRegressCommands.Clear();
            SubActionCommands.Clear();
        }

        /// <summary>
        /// Maps ACH to the check entry view and Credit to the card entry view. Any other value
        /// leaves InputControl unchanged.
        /// </summary>
        private void ChangePaymentType(PaymentType type, bool dispatch = true)
        {
            Action action = null;
            switch (type)
            {
                case PaymentType.ACH:
                    action = DisplayCheckInput;
                    break;
                case PaymentType.Credit:
                    action = DisplayCreditInput;
                    break;
            }

            if (action != null)
            {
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

        private void DisplayCreditInput()
        {
            InputControl = Kernel.Container.GetInstance<ICardEntryView>();
        }

        private void DisplayCheckInput()
        {
            InputControl = Kernel.Container.GetInstance<ICheckEntryView>();
        }

        private bool AddAchPayment()
        {
            var outcome = false;
            // The step change is queued and then ForceRunDispatcher is called, so the
            // SavingPayment setup takes effect before the blocking save starts.
            ChangeStep(Step.SavingPayment);
            ForceRunDispatcher();

            var validationResults = _achEntryValidator.Validate(AchModel).ToArray();
            // TransType is captured here and written back at the end, so whatever the customer
            // calls leave in it does not outlive this method.
            var tempTrans = EasyIntegrator.TransFields.TransType;
            if (!validationResults.Any())
            {
                // Every field comes from the check entry model, and SecondarySort is fixed at "0".
                var thePayment = new PaymentMethod
                {
                    MethodType = EasyIntegrator.Customer.METHODTYPE_ACH,
                    Account = AchModel.AccountNumber,
                    Routing = AchModel.RoutingNumber,
                    MethodName = AchModel.CustomerName,
                    AccountType = AchModel.SelectedCheckType,
                    RecordType = AchModel.SelectedAchFormat,
                    DriversLicense = AchModel.DriversLicenseNumber,
                    DriversLicenseState = AchModel.SelectedState,
                    SecondarySort = "0"
                };

                MessageBus.Send(new UpdateProgressLabel{Text = "Saving payment method..." });
                ForceRunDispatcher();

                try
                {
                    // The new method is saved and the customer is reloaded to read the stored
                    // record. PaymentID and ResultMessage are set before the lookup, so they stay
                    // set even if First throws because the id is missing, which the catch shows as
                    // an exception.
                    var methodId = EasyIntegrator.Customer.addCustomerPaymentMethod(thePayment, true, true);
                    var updatedCustomer = EasyIntegrator.Customer.getCustomerObject(EasyIntegrator.Customer.CustomerRef);

                    EasyIntegrator.Customer.PaymentID = methodId;
                    EasyIntegrator.ResultsFields.ResultMessage = "Payment " + methodId + " Added";
                    EasyIntegrator.ResultsFields.safeMaskedAccount = StaticMethods.MaskAndTruncate(thePayment.Account);

                    var updatedPayment = updatedCustomer.PaymentMethods.First(x => x.MethodID == methodId);

                    PaymentsModel.AchPaymentMethods.Add(updatedPayment);
                    PaymentsModel.DefaultPaymentMethod = updatedPayment;
                    outcome = true;

                    MessageBus.Send(new UpdateProgressLabel { Text = "Finished." });
                    ForceRunDispatcher();
                }
                catch (Exception e)
                {
                    MessageBus.Send(new ShowException{Exception = e});
                }
                    
                // The form is cleared after any save attempt, whether it succeeded or not, but not
                // after a validation failure, so the user can correct the entries.
                MessageBus.Send(new ClearAchForm{AllowFocusChange=true});
            }
            else
            {
                // Every validation message is joined with newlines into one alert.
                MessageBus.Send(new ShowAlertMessage{Message = string.Join("\n",validationResults)});
                ForceRunDispatcher();
            }

            EasyIntegrator.TransFields.TransType = tempTrans;
            // The screen returns to the AddingPayment step on every path, and outcome stays false
            // unless the save and lookup both succeeded.
            ChangeStep(Step.AddingPayment);
            TryActivateWindow();
            return outcome;
        }

        private bool AddCreditPayment()
        {
            var outcome = false;
            ChangeStep(Step.SavingPayment);

            // Snapshots the customer reference, transaction type, billing zip, street address and
            // a copy of the customer fields, because authorizing and voiding the card can change
            // them. These are restored after an authorization attempt.
            var savedCustomerRef = EasyIntegrator.Customer.CustomerRef;
            var savedTransType = EasyIntegrator.TransFields.TransType;
            var savedZip = EasyIntegrator.TransFields.BillingZip;
            var savedStreetAddress = EasyIntegrator.TransFields.BillingStreetAddress;
            var savedCustomerFields = EasyIntegrator.Customer.customerFields.Copy();

            var validationResults = _cardEntryValidator.Validate(CardEntryModel).ToArray();

            if (validationResults.Any())
            {
                MessageBus.Send(new ShowAlertMessage { Message = string.Join("\n", validationResults) });
                ForceRunDispatcher();
            }
            else
            {
                MessageBus.Send(new UpdateProgressLabel{ Text = "Authorizing card..."});
                ForceRunDispatcher();
                // The reverter records IgnoreDevice and SilentDevice before both are forced true,
                // and it restores them only on the path where the card was accepted.
                var reverter = new ConfigReverter();
                reverter.Track(EasyIntegrator, ei => ei.IgnoreDevice);
                reverter.Track(EasyIntegrator, ei => ei.SilentDevice);
                EasyIntegrator.SilentDevice = true;
                EasyIntegrator.IgnoreDevice = true;
                var goodCard = true;
                // A pre-authorization runs only when AVS checking is requested; otherwise goodCard
                // stays true and the card is treated as acceptable.
                if (CardEntryModel.CheckAvs)
                    goodCard = EasyIntegrator.Customer.preAuth(CardEntryModel.CardData, CardEntryModel.ExpirationDate,
                        CardEntryModel.Address, CardEntryModel.ZipCode, CardEntryModel.CvvCode,
                        CardEntryModel.CardName);
                if (goodCard == true)
                {
                    // Without an AVS check the card is accepted automatically. With a check, the
                    // user's answer in the CVV response dialog decides, and a closed dialog with
                    // no result counts as rejection.
                    var acceptCvvInfo = !CardEntryModel.CheckAvs;
                    if (CardEntryModel.CheckAvs)
                    {
                        ThreadGuard.RunSta(() =>
                        {
                            // The dialog is resolved inside a SimpleInjector thread-scoped
                            // lifestyle scope, which services registered with that lifestyle need
                            // in order to resolve.
                            using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
                            {
                                var cvvReplyDialog = Kernel.Container.GetInstance<IBritetecDialog>();
                                cvvReplyDialog.SetViewModel<ICvvResponseDialogViewModel>();
                                acceptCvvInfo = cvvReplyDialog.ShowDialog().GetValueOrDefault();
                            }
                        });
                    }
                    var results = EasyIntegrator.ResultsFields;
                    var trans = EasyIntegrator.TransFields;
                    var isFake = EasyIntegrator.Customer.IsFake;
                    // The pre-auth's transaction id sits in UniqueTransRef and processing display
                    // is suppressed only while GenericVoid runs. Both are cleared afterwards, and
                    // the void runs only when a pre-auth was made.
                    trans.UniqueTransRef = results.UniqueTransID;
                    trans.dontShowProcessing = true;
                    EasyIntegrator.IgnoreDevice = true;
                    if (CardEntryModel.CheckAvs)
                        EasyIntegrator.GenericVoid();
                    trans.dontShowProcessing = false;
                    trans.UniqueTransRef = null;
                    // The customer reference is put back before saving, so the method is added to
                    // the original customer and that customer is reloaded.
                    EasyIntegrator.Customer.CustomerRef = savedCustomerRef;
                    // Save only for a real (not fake) customer whose AVS/CVV answer was accepted.
                    if (!(isFake) && acceptCvvInfo)
                    {
                        MessageBus.Send(new UpdateProgressLabel{Text = "Saving payment method..."});
                        ForceRunDispatcher();
                        var thePayment = new PaymentMethod
                        {
                            MethodType = EasyIntegrator.Customer.METHODTYPE_CREDITCARD,
                            CardNumber = CardEntryModel.CardNumber,
                            CardExpiration = CardEntryModel.ExpirationDate,
                            AvsStreet = CardEntryModel.Address,
                            MethodName = CardEntryModel.CardName,
                            CardCode = CardEntryModel.CvvCode,
                            AvsZip = CardEntryModel.ZipCode,
                            SecondarySort = "0"
                        };
                        try
                        {
                            var methodId = EasyIntegrator.Customer.addCustomerPaymentMethod(thePayment, true, true);
                            EasyIntegrator.Customer.PaymentID = methodId;
                            var updatedCustomer = EasyIntegrator.Customer.getCustomerObject(EasyIntegrator.Customer.CustomerRef);
                            // First throws if the new id is absent from the reloaded list. The
                            // general catch below turns that into an exception message.
                            var updatedPayment = updatedCustomer.PaymentMethods.First(x => x.MethodID == methodId);

                            results.ResultMessage = $"Payment {methodId} Added";
                            // The mask, card type and expiry come from the reloaded record rather
                            // than from the form, while the billing name is taken from the form.
                            results.safeMaskedAccount = StaticMethods.MaskAndTruncate(updatedPayment.CardNumber);
                            results.AccountCardType = StaticMethods.CustomerCardType(updatedPayment.CardType);
                            results.AccountExpiryDate = updatedPayment.CardExpiration;
                            results.BillingName = CardEntryModel.CardName;

                            MessageBus.Send(new UpdateProgressLabel{ Text = "Finished." });
                            PaymentsModel.CreditPaymentMethods.Add(updatedPayment);
                            PaymentsModel.DefaultPaymentMethod = updatedPayment;
                            outcome = true;
                        }
                        catch (SoapHeaderException e)
                        {
                            EasyIntegrator.ResultsFields.setException(e);
                        }
                        catch (Exception e)
                        {
                            MessageBus.Send(new ShowException { Exception = e });
                        }
                    }
                    // This restores both tracked device flags whether or not the save ran.
                    reverter.Revert();
                }
                else
                {
                    // A failed pre-authorization shows an alert and a progress message, and no
                    // payment method is saved.
                    MessageBus.Send(new ShowAlertMessage { Message = "Invalid card number."});
                    MessageBus.Send(new UpdateProgressLabel { Text = "Unable to Authorize card..." });
                    ForceRunDispatcher();
                }
                // These fields are restored after both an accepted and a rejected card.
                EasyIntegrator.TransFields.TransType = savedTransType;
                EasyIntegrator.TransFields.BillingZip = savedZip;
                EasyIntegrator.TransFields.BillingStreetAddress = savedStreetAddress;
                EasyIntegrator.Customer.customerFields = savedCustomerFields;
                // The credit form is cleared without moving focus, because focus is reset
                // explicitly at the end of the method.
                MessageBus.Send(new ClearCreditForm { AllowFocusChange = false });
            }
            MessageBus.Send(new UpdateProgressLabel { Text = "Waiting For Input" });
            // IgnoreDevice is set to the configured value on every path, which overrides the value
            // the reverter restored.
            EasyIntegrator.IgnoreDevice = _ignoreDevice;
            ChangeStep(Step.AddingPayment);
            TryActivateWindow();
            // The focus flag is set false and then true so the card number field takes focus again
            // for the next entry.
            CardEntryModel.CardNumberFocus = false;
            CardEntryModel.CardNumberFocus = true;
            return outcome;
        }
    }
}
