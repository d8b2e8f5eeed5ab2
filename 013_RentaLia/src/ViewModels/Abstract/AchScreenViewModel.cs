/*
 * Runs a check (ACH) payment screen in two steps: entering check details, then showing the result.
 * The constructor stores the injected models and services and hands Initialize to Dispatch, which
 * fills the entry model with check types, formats and states. It then calls
 * ChangeStep(Step.GetCheck) to set up the input views and commands. TryProcessing validates the
 * entry, copies it into EasyIntegrator.TransFields, builds the request and moves to Step.Results.
 * Cancel marks the transaction cancelled unless an approval number exists, and also moves to
 * Results. SetupForResults either shows the results view from EasyIntegrator.ResultsFields or
 * closes the screen, depending on two configuration flags.
 */
namespace RentaLia.ViewModels.Abstract
{
    using System.Linq;
    using FentaNix;
    using ZalraVex.Interface;
    using RentaLia.Interfaces;
    using RentaLia.Interfaces.Models;
    using GalaSoft.MvvmLight.Command;
    using IOC;
    using JetBrains.Annotations;
    using Messaging;
    using Messaging.Messages;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Threading;

    [UsedImplicitly]
    public abstract class AchScreenViewModel : BritetecScreenViewModel, IAchScreenViewModel
    {
        #region Fields & Properties

        /// <summary>
        /// Starts at Step.Initializing, the enum's zero value, so the constructor's first
        /// ChangeStep(Step.GetCheck) is not skipped by the equality check in ChangeStep.
        /// </summary>
        protected Step CurrentStep;
        protected readonly IGeoDataService GeoDataService;
        protected readonly IAchService AchService;
        private AmountModel _AmountModel;
        private ResultsModel _ResultsModel;
        private Level2TaxModel _TaxModel;
        private AchEntryModel _AchModel;
        private string _AmountLabel;
        private bool _CanEditAmount;
        private bool _ShowSubAmount;
        private bool _ShowTip;
        private string _SubAmount;
        private string _TipAmount;

        /// <summary>
        /// Like every property in this region, the setter is private and raises a change
        /// notification only when the value differs, so assigning the same model instance again
        /// causes no refresh.
        /// </summary>
        public AmountModel AmountModel
        {
            get => _AmountModel;
            private set
            {
                if (Equals(_AmountModel, value)) return;
                _AmountModel = value;
                OnPropertyChanged(Cr.AmountModel);
            }
        }

        public ResultsModel ResultsModel
        {
            get => _ResultsModel;
            private set
            {
                if (Equals(_ResultsModel, value)) return;
                _ResultsModel = value;
                OnPropertyChanged(Cr.ResultsModel);
            }
        }

        public Level2TaxModel TaxModel
        {
            get => _TaxModel;
            private set
            {
                if (Equals(_TaxModel, value)) return;
                _TaxModel = value;
                OnPropertyChanged(Cr.TaxModel);
            }
        }

        public AchEntryModel AchModel
        {
            get => _AchModel;
            private set
            {
                if (Equals(_AchModel, value)) return;
                _AchModel = value;
                OnPropertyChanged(Cr.AchModel);
            }
        }

        /// <summary>
        /// String properties here compare ordinally, so a change in letter case alone still raises
        /// a notification.
        /// </summary>
        public string AmountLabel
        {
            get => _AmountLabel;
            private set
            {
                if (string.Equals(_AmountLabel, value, StringComparison.Ordinal)) return;
                _AmountLabel = value;
                OnPropertyChanged(Cr.AmountLabel);
            }
        }

        public bool CanEditAmount
        {
            get => _CanEditAmount;
            private set
            {
                if (_CanEditAmount == value) return;
                _CanEditAmount = value;
                OnPropertyChanged(Cr.CanEditAmount);
            }
        }

        public bool ShowSubAmount
        {
            get => _ShowSubAmount;
            private set
            {
                if (_ShowSubAmount == value) return;
                _ShowSubAmount = value;
                OnPropertyChanged(Cr.ShowSubAmount);
            }
        }

        public bool ShowTip
        {
            get => _ShowTip;
            private set
            {
                if (_ShowTip == value) return;
                _ShowTip = value;
                OnPropertyChanged(Cr.ShowTip);
            }
        }

        public string SubAmount
        {
            get => _SubAmount;
            private set
            {
                if (string.Equals(_SubAmount, value, StringComparison.Ordinal)) return;
                _SubAmount = value;
                OnPropertyChanged(Cr.SubAmount);
            }
        }

        public string TipAmount
        {
            get => _TipAmount;
            private set
            {
                if (string.Equals(_TipAmount, value, StringComparison.Ordinal)) return;
                _TipAmount = value;
                OnPropertyChanged(Cr.TipAmount);
            }
        }

        #endregion

        #region Constructors

        protected AchScreenViewModel(IEasyIntegrator easyIntegrator, Dispatcher dispatcher, AmountModel amountModel,
            ResultsModel resultsModel, Level2TaxModel taxModel, AchEntryModel achModel, TransactionModel transactionModel,
            IGeoDataService geodataService, IAchService achService) :
            base(easyIntegrator, transactionModel, dispatcher)
        {
            GeoDataService = geodataService;
            AchService = achService;
            AmountModel = amountModel;
            ResultsModel = resultsModel;
            TaxModel = taxModel;
            AchModel = achModel;
            // Initialize is handed to Dispatch before ChangeStep hands it SetupForCheckInput.
            Dispatch(Initialize);
            ChangeStep(Step.GetCheck);
            // A Shutdown message cancels and closes through HandleShutdown. A CancelTransaction
            // message runs Cancel, the same method the cancel button's command runs.
            MessageBus.Receive<Shutdown>(this, HandleShutdown);
            MessageBus.Receive<CancelTransaction>(this, _ => Cancel());
            TryActivateWindow();
        }

        #endregion

        private void Initialize()
        {
            AmountLabel = "Amount";
            AmountModel.ShowAmount = true;
            AmountModel.Amount = EasyIntegrator.TransFields.AmountTotal.FormatAsAmount();
            // The sequence is materialised once so the list and its default selection come from
            // the same items; First throws InvalidOperationException if the service returns no
            // types.
            var types = AchService.GetAchTypes().ToArray();
            AchModel.CheckTypes = types;
            AchModel.SelectedCheckType = types.First();
            AchModel.AchFormats = AchService.GetAchFormats();
            AchModel.SelectedAchFormat = AchService.GetDefaultAchFormat();
            AchModel.ShowAchFormat = AchService.UseAchFormat;
            TaxModel.ShowLevel2 = false;
            TaxModel.ShowLevel2Advanced = false;
            ShowTip = false;
            ShowSubAmount = false;
            AchModel.States = GeoDataService.GetAllStates();
        }

        /// <summary>
        /// Asking for the current step does nothing, so a second Cancel while already on Results
        /// does not rebuild the results view. Step values other than GetCheck and Results are
        /// recorded but trigger no setup.
        /// </summary>
        protected void ChangeStep(Step step)
        {
            if (CurrentStep == step) return;
            CurrentStep = step;
            switch (step)
            {
                case Step.GetCheck:
                    Dispatch(SetupForCheckInput);
                    break;
                case Step.Results:
                    Dispatch(SetupForResults);
                    break;
            }
        }

        private void SetupForCheckInput()
        {
            MessageBus.Send(new UpdateProgressLabel {Text = "Enter Check Details..."});
            InputControl = Kernel.Container.GetInstance<ICheckEntryView>();
            SummaryControl = Kernel.Container.GetInstance<ISaleSummaryView>();
            // Process and cancel commands exist only on this step; CloseCommand is cleared here
            // and created only in SetupForResults.
            ProcessCommand = new RelayCommand(TryProcessing, false);
            CancelCommand = new RelayCommand(Cancel, false);
            CloseCommand = null;
            ShowVirtualKeyboard = true;
        }

        private void SetupForResults()
        {
            // The results view appears when DisplayResultScreen is on, or when the transaction
            // failed and DisplayResultScreenOnError is on. Example: DisplayResultScreen false,
            // ResultStatus false, DisplayResultScreenOnError true gives false || (true && true) =
            // true, so the view shows. With ResultStatus true, the same settings close the screen.
            if (EasyIntegrator.ConfigFields.DisplayResultScreen || (!EasyIntegrator.ResultsFields.ResultStatus && EasyIntegrator.ConfigFields.DisplayResultScreenOnError))
            {
                var result = EasyIntegrator.ResultsFields;
                InputControl = Kernel.Container.GetInstance<IResultsView>();
                MessageBus.Send(new UpdateProgressLabel { Text = Strings.Complete });
                SummaryControl = null;
                ShowVirtualKeyboard = false;
                ResultsModel.ResultTitle = result.ResultStatus ? "Transaction Successful" : "Transaction Declined";
                TransactionModel.TransactionSuccessful = result.ResultStatus;
                // The shown amount is replaced by the amount processed from the results fields,
                // not the amount entered.
                AmountModel.Amount = result.AmountProcessed.FormatAsAmount();
                ResultsModel.ApprovalNumber = result.ApprovalNumberResult;
                // A success always reads "Approved". On failure the results' own message is shown,
                // for example the cancellation text that Cancel writes.
                ResultsModel.ResultMessage = result.ResultStatus ? "Approved" : result.ResultMessage;
                ProcessCommand = null;
                CancelCommand = null;
                CloseCommand = new RelayCommand(Close, false);
                CloseButtonFocus = true;
                StartResultsScreenTimer();
            }
            else
            {
                TryCloseScreen();
            }
        }

        private void HandleShutdown([NotNull] Shutdown shutdownInfo)
        {
            // The CancelTransaction message sent here is the same type the constructor routes to
            // Cancel.
            MessageBus.Send(new CancelTransaction());
            TryCloseScreen();
        }

        protected void TryProcessing()
        {
            // success is set only after both request calls return, so if either throws the step
            // does not change.
            var success = false;
            if (ValidateCheck())
            {
                // Entry fields are copied onto the shared TransFields object. TransType is not
                // touched here; its current value is passed to both request calls.
                var transFields = EasyIntegrator.TransFields;
                transFields.BillingName = AchModel.CustomerName;
                transFields.AccountData = AchModel.AccountNumber;
                transFields.Routing = AchModel.RoutingNumber;
                transFields.ACHType = AchModel.SelectedCheckType;
                transFields.ACHFormat = AchModel.SelectedAchFormat;
                transFields.DriversLicense = AchModel.DriversLicenseNumber;
                transFields.CheckNumber = AchModel.CheckNumber;
                transFields.DriversLicenseState = AchModel.SelectedState;
                transFields.Phone = AchModel.TelephoneNumber;
                // PrepareCcRequest runs before GetXmlRequest, both after every field is copied.
                EasyIntegrator.PrepareCcRequest(transFields.TransType);
                EasyIntegrator.GetXmlRequest(transFields.TransType);
                success = true;
            }
            if (success) ChangeStep(Step.Results);
        }

        protected void Cancel()
        {
            // SoftwareCancel is sent in every case. The results are overwritten only when no
            // approval number is present, so an approved transaction keeps its status and message.
            // Results is entered either way.
            MessageBus.Send(new SoftwareCancel());
            if (string.IsNullOrWhiteSpace(EasyIntegrator.ResultsFields.ApprovalNumberResult))
            {
                TransactionModel.TransactionSuccessful = false;
                EasyIntegrator.ResultsFields.ResultStatus = false;
                EasyIntegrator.ResultsFields.ResultMessage = Strings.Cancelled;
            }
            ChangeStep(Step.Results);
        }

        protected void Close()
        {
            TryCloseScreen();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one alert is shown.
        /// Example: a blank customer name together with a zero amount reports only "Customer Name
        /// Required." The check number is tested only with IsNumeric, with no separate required
        /// check.
        /// </summary>
        private bool ValidateCheck()
        {
            var isValid = true;
            var message = string.Empty;

            if (string.IsNullOrWhiteSpace(AchModel.CustomerName))
                message = "Customer Name Required.";
            else if (AmountModel.Amount.ParseAmount() <= 0M)
                message = "Invalid Amount.";
            else if (string.IsNullOrWhiteSpace(AchModel.RoutingNumber))
                message = "Routing Number Required.";
            else if (!AchModel.RoutingNumber.IsNumeric())
                message = "Invalid Routing Number - Alpha Characters Not Allowed";
            else if (string.IsNullOrWhiteSpace(AchModel.AccountNumber))
                message = "Account Number Required.";
            else if (!AchModel.AccountNumber.IsNumeric())
                message = "Invalid Account Number - Alpha Characters Not Allowed.";
            else if (!AchModel.CheckNumber.IsNumeric())
                message = "Invalid Check Number - Alpha Characters Not Allowed.";

            // message stays empty when every check passes; otherwise a ShowAlertMessage is sent
            // and the method returns false.
            if (!string.IsNullOrWhiteSpace(message))
            {
                MessageBus.Send(new ShowAlertMessage {Message = message});
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Initializing is never passed to ChangeStep here; it serves only as CurrentStep's
        /// starting value.
        /// </summary>
        protected enum Step
        {
            Initializing,
            GetCheck,
            Results
        }
    }
}
