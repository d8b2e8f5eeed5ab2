/*
 * Base view model for a windowed transaction screen: it holds bindable text, hosted views, command
 * slots, focus flags and button state, and every setter raises a change notification only when the
 * value actually differs. The constructor seeds state from the integrator (transaction caption,
 * test mode, quick info, virtual keyboard setting) and subscribes to three message bus messages:
 * progress label updates, focus advance requests and question dialogs. Derived classes fill in
 * commands and views, and may start a one-shot results timer that closes the screen when it
 * expires. Closing stops that timer, and Dispose removes the bus subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using ZalraVex.Helpers;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using RentaLia.UITools;
using GalaSoft.MvvmLight.CommandWpf;
using Messaging;
using Messaging.Messages;
using SimpleInjector.Lifestyles;
using Trans = ZalraVex.Interface.Trans;

namespace RentaLia.ViewModels.Abstract
{
    public abstract class BritetecScreenViewModel : WindowedViewModel, IBritetecScreenViewModel
    {
        /// <summary>
        /// One-shot timer created by StartResultsScreenTimer and disposed by
        /// StopResultsScreenTimer; it stays null until the first start.
        /// </summary>
        private Timer _resultsScreenTimer;
        protected readonly IEasyIntegrator EasyIntegrator;

        /// <summary>
        /// Exposed through getter-only properties, so the dictionary instances stay fixed for the
        /// view model's life and only their entries change.
        /// </summary>
        private readonly IDictionary<string, ICommand> _subRegressCommands = new ObservableDictionary<string, ICommand>();
        private readonly IDictionary<string, ICommand> _subActionCommands = new ObservableDictionary<string, ICommand>();

        /// <summary>
        /// Raised by TryMoveNextFocus on the dispatcher, either when a derived class asks or when a
        /// MoveToNextFocus message arrives.
        /// </summary>
        public event MoveNextFocus MoveNextFocus;

        /// <summary>
        /// Backing fields for the bindable properties below; the bool fields start false unless the
        /// constructor sets them.
        /// </summary>
        string _title;
        string _subtitle;
        string _message;
        bool _waiting;
        IView _inputControl;
        IEnumerable<string> _tabs;
        string _selectedTab;
        IView _summaryControl;
        IView _optionInfoControl;
        string _version;
        TransactionModel _transactionModel;
        ICommand _acceptCommand;
        ICommand _processCommand;
        ICommand _redoCommand;
        ICommand _cancelCommand;
        ICommand _closeCommand;
        ICommand _tabChangedCommand;
        ICommand _windowClosingCommand;
        ICommand _saveCardCommand;
        ICommand _saveCommand;

        bool _saveHasFocus;
        bool _closeButtonFocus;
        bool _acceptButtonFocus;
        bool _acceptButtonVisibilityFlag;
        bool _redoButtonFocus;
        bool _processButtonFocus;
        bool _saveCardFocus;
        bool _canEditOnInputControl;
        bool _canEditOnSummaryControl;
        string _cancelText;
        string _redoText;
        bool? _windowResult;
        bool _allowVirtualKeyboard;
        bool _showVirtualKeyboard;
        bool _virtualKeyboardToggled;
        bool _acceptButtonEnabled;
        bool _redoButtonEnabled;
        bool _cancelButtonEnabled;

        /// <summary>
        /// Title and TransactionModel come from the parameters before the EasyIntegrator field is
        /// assigned; InTestMode is read only after that assignment, from the same integrator
        /// instance.
        /// </summary>
        protected BritetecScreenViewModel(IEasyIntegrator easyIntegrator, TransactionModel transactionModel, Dispatcher dispatcher) : base(dispatcher)
        {
            TransactionModel = transactionModel;
            Title = Trans.getTransCaption(easyIntegrator.TransFields.TransType);
            CancelText = "CANCEL";
            RedoText = "REDO";
            AcceptButtonEnabled = true;
            RedoButtonEnabled = true;
            CancelButtonEnabled = true;

            EasyIntegrator = easyIntegrator;
            InTestMode = EasyIntegrator.CommunicationFields.InTestMode;

            // Progress messages are the only writer of Message, since its setter is private;
            // Waiting follows the message's own flag.
            MessageBus.Receive<UpdateProgressLabel>(this, message =>
            {
                Message = message.Text;
                Waiting = message.IsWaitingMessage;
            });
            MessageBus.Receive<MoveToNextFocus>(this, _ => TryMoveNextFocus());
            // The dialog is built on the dispatcher, then shown on a new STA thread, because WPF
            // windows require a single-threaded apartment. Join blocks the dispatcher thread until
            // the dialog closes. The answer is written into dialogInfo.Result.Value, where the
            // sender of the message can read it.
            MessageBus.Receive<ShowQuestionDialogMessage>(this, dialogInfo =>
            {
                Dispatch(() =>
                {
                    Thread thread = new Thread(() =>
                    {
                        // A thread-scoped lifestyle scope is opened so that scoped registrations
                        // resolved for the dialog live only for this thread and are disposed when
                        // the using block ends.
                        using (ThreadScopedLifestyle.BeginScope(IOC.Kernel.Container))
                        {
                            IBritetecDialog britetecDialog = IOC.Kernel.Container.GetInstance<IBritetecDialog>();
                            IBritetecQuestionDialogViewModel britetecQuestion = britetecDialog.SetViewModel<IBritetecQuestionDialogViewModel>();

                            britetecQuestion.Title = dialogInfo.Title;
                            britetecQuestion.Message = dialogInfo.Question;
                            britetecDialog.ShowDialog();
                            dialogInfo.Result.Value = britetecQuestion.Result;
                        }
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();
                }, DispatcherPriority.Normal);
            });

            // Version shows the integrator's setup quick info string as given; nothing here
            // formats or validates it.
            Version = EasyIntegrator.SetupQuickInfo;

            // Both areas start editable; derived screens can turn them off, for example while a
            // transaction runs.
            CanEditOnInputControl = true;
            CanEditOnSummaryControl = true;

            // The keyboard setting is read as a tri-state: 2 disables the keyboard entirely, 1
            // allows it and starts toggled on, and any other value, such as 0, allows it but
            // starts toggled off.
            AllowVirtualKeyboard = EasyIntegrator.ConfigFields.ShowVirtualKeyboard != 2;
            VirtualKeyboardToggled = EasyIntegrator.ConfigFields.ShowVirtualKeyboard == 1;
        }

        /// <summary>
        /// Like every setter in this class, it returns early when the new value equals the current
        /// one, so bindings see PropertyChanged only on real changes; strings compare ordinally, so
        /// "Cancel" and "CANCEL" count as different.
        /// </summary>
        public string Title
        {
            get => _title;
            set { if (string.Equals(_title, value, StringComparison.Ordinal)) return; _title = value; OnPropertyChanged(); }
        }

        public string Subtitle
        {
            get => _subtitle;
            set { if (string.Equals(_subtitle, value, StringComparison.Ordinal)) return; _subtitle = value; OnPropertyChanged(); }
        }

        public string Message
        {
            get => _message;
            private set { if (string.Equals(_message, value, StringComparison.Ordinal)) return; _message = value; OnPropertyChanged(); }
        }
        public bool Waiting
        {
            get => _waiting;
            set { if (_waiting == value) return; _waiting = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Hosted views and commands compare with object.Equals, so assigning the same instance
        /// again raises no notification.
        /// </summary>
        public IView InputControl
        {
            get => _inputControl;
            set { if (Equals(_inputControl, value)) return; _inputControl = value; OnPropertyChanged(); }
        }

        public IEnumerable<string> Tabs
        {
            get => _tabs;
            set { if (Equals(_tabs, value)) return; _tabs = value; OnPropertyChanged(); }
        }

        public string SelectedTab
        {
            get => _selectedTab;
            set { if (string.Equals(_selectedTab, value, StringComparison.Ordinal)) return; _selectedTab = value; OnPropertyChanged(); }
        }

        public IView SummaryControl
        {
            get => _summaryControl;
            set { if (Equals(_summaryControl, value)) return; _summaryControl = value; OnPropertyChanged(); }
        }

        public IView OptionInfoControl
        {
            get => _optionInfoControl;
            set { if (Equals(_optionInfoControl, value)) return; _optionInfoControl = value; OnPropertyChanged(); }
        }

        public string Version
        {
            get => _version;
            set { if (string.Equals(_version, value, StringComparison.Ordinal)) return; _version = value; OnPropertyChanged(); }
        }

        public TransactionModel TransactionModel
        {
            get => _transactionModel;
            set { if (Equals(_transactionModel, value)) return; _transactionModel = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// No setter exists, so bindings always see the same dictionary; derived classes add
        /// sub-commands by key, and a duplicate key follows the dictionary's own Add or indexer
        /// rules.
        /// </summary>
        public IDictionary<string, ICommand> SubRegressCommands => _subRegressCommands;
        public IDictionary<string, ICommand> SubActionCommands => _subActionCommands;

        public ICommand AcceptCommand
        {
            get => _acceptCommand;
            set { if (Equals(_acceptCommand, value)) return; _acceptCommand = value; OnPropertyChanged(); }
        }

        public ICommand ProcessCommand
        {
            get => _processCommand;
            set { if (Equals(_processCommand, value)) return; _processCommand = value; OnPropertyChanged(); }
        }

        public ICommand RedoCommand
        {
            get => _redoCommand;
            set { if (Equals(_redoCommand, value)) return; _redoCommand = value; OnPropertyChanged(); }
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set { if (Equals(_cancelCommand, value)) return; _cancelCommand = value; OnPropertyChanged(); }
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set { if (Equals(_closeCommand, value)) return; _closeCommand = value; OnPropertyChanged(); }
        }

        public ICommand TabChangedCommand
        {
            get => _tabChangedCommand;
            set { if (Equals(_tabChangedCommand, value)) return; _tabChangedCommand = value; OnPropertyChanged(); }
        }

        public ICommand WindowClosingCommand
        {
            get => _windowClosingCommand;
            set { if (Equals(_windowClosingCommand, value)) return; _windowClosingCommand = value; OnPropertyChanged(); }
        }

        public ICommand SaveCardCommand
        {
            get => _saveCardCommand;
            set { if (Equals(_saveCardCommand, value)) return; _saveCardCommand = value; OnPropertyChanged(); }
        }

        public ICommand SaveCommand
        {
            get => _saveCommand;
            set { if (Equals(_saveCommand, value)) return; _saveCommand = value; OnPropertyChanged(); }
        }

        public bool SaveHasFocus
        {
            get => _saveHasFocus;
            set { if (_saveHasFocus == value) return; _saveHasFocus = value; OnPropertyChanged(); }
        }
        public bool CloseButtonFocus
        {
            get => _closeButtonFocus;
            set { if (_closeButtonFocus == value) return; _closeButtonFocus = value; OnPropertyChanged(); }
        }

        public bool AcceptButtonFocus
        {
            get => _acceptButtonFocus;
            set { if (_acceptButtonFocus == value) return; _acceptButtonFocus = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Starts false, since the constructor never sets it, so the accept button is hidden until
        /// a derived class shows it.
        /// </summary>
        public bool AcceptButtonVisibilityFlag
        {
            get => _acceptButtonVisibilityFlag;
            set { if (_acceptButtonVisibilityFlag == value) return; _acceptButtonVisibilityFlag = value; OnPropertyChanged(); }
        }

        public bool RedoButtonFocus
        {
            get => _redoButtonFocus;
            set { if (_redoButtonFocus == value) return; _redoButtonFocus = value; OnPropertyChanged(); }
        }

        public bool ProcessButtonFocus
        {
            get => _processButtonFocus;
            set { if (_processButtonFocus == value) return; _processButtonFocus = value; OnPropertyChanged(); }
        }

        public bool SaveCardFocus
        {
            get => _saveCardFocus;
            set { if (_saveCardFocus == value) return; _saveCardFocus = value; OnPropertyChanged(); }
        }

        public bool CanEditOnInputControl
        {
            get => _canEditOnInputControl;
            set { if (_canEditOnInputControl == value) return; _canEditOnInputControl = value; OnPropertyChanged(); }
        }

        public bool CanEditOnSummaryControl
        {
            get => _canEditOnSummaryControl;
            set { if (_canEditOnSummaryControl == value) return; _canEditOnSummaryControl = value; OnPropertyChanged(); }
        }

        public string CancelText
        {
            get => _cancelText;
            set { if (string.Equals(_cancelText , value, StringComparison.Ordinal)) return; _cancelText = value; OnPropertyChanged();  }
        }

        public string RedoText
        {
            get => _redoText;
            set { if (string.Equals(_redoText, value, StringComparison.Ordinal)) return; _redoText = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Nullable.Equals keeps null distinct from false, so moving from no result to false still
        /// notifies.
        /// </summary>
        public bool? WindowResult
        {
            get => _windowResult;
            set { if (Nullable.Equals(_windowResult, value)) return; _windowResult = value; OnPropertyChanged(); }
        }

        public bool AllowVirtualKeyboard
        {
            get => _allowVirtualKeyboard;
            set { if(_allowVirtualKeyboard == value) return; _allowVirtualKeyboard = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Never set in this class; it starts false even when VirtualKeyboardToggled starts true.
        /// </summary>
        public bool ShowVirtualKeyboard
        {
            get => _showVirtualKeyboard;
            set { if(_showVirtualKeyboard == value) return; _showVirtualKeyboard = value; OnPropertyChanged();}
        }

        public bool VirtualKeyboardToggled
        {
            get => _virtualKeyboardToggled;
            set { if(_virtualKeyboardToggled == value) return; _virtualKeyboardToggled = value; OnPropertyChanged(); }
        }

        public bool AcceptButtonEnabled
        {
            get => _acceptButtonEnabled;
            set { if (_acceptButtonEnabled == value) return; _acceptButtonEnabled = value; OnPropertyChanged(); }
        }

        public bool RedoButtonEnabled
        {
            get => _redoButtonEnabled;
            set { if (_redoButtonEnabled == value) return; _redoButtonEnabled = value; OnPropertyChanged(); }
        }

        public bool CancelButtonEnabled
        {
            get => _cancelButtonEnabled;
            set { if (_cancelButtonEnabled == value) return; _cancelButtonEnabled = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Only unregisters this instance from the message bus, which undoes the three Receive
        /// subscriptions made in the constructor.
        /// </summary>
        public override void Dispose()
        {
            MessageBus.UnRegister(this);
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot make it null. The call is dispatched at Normal priority so subscribers run
        /// on the dispatcher thread. With no subscribers the method does nothing.
        /// </summary>
        protected void TryMoveNextFocus()
        {
            MoveNextFocus handler = MoveNextFocus;
            if (handler != null) Dispatch(() => handler(), DispatcherPriority.Normal);
        }

        /// <summary>
        /// A configured timeout of 0 falls back to 60 seconds; any other value is taken as seconds,
        /// so 30 gives a due time of 30000 ms. A period of 0 makes the timer fire once and not
        /// repeat.
        /// </summary>
        protected void StartResultsScreenTimer()
        {
            int timeoutSeconds = EasyIntegrator.ConfigFields.ResultsScreenTimeout == 0
                ? 60
                : EasyIntegrator.ConfigFields.ResultsScreenTimeout;

            _resultsScreenTimer = new Timer(ResultsScreenTimeout, null, timeoutSeconds * 1000, 0);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the dispatcher, and closes the screen through the same
        /// path a user close would take.
        /// </summary>
        private void ResultsScreenTimeout(object state)
        {
            TryCloseScreen();
        }

        /// <summary>
        /// Does nothing if the timer was never started. The field is not cleared, so a later call
        /// disposes the same timer again.
        /// </summary>
        protected void StopResultsScreenTimer()
        {
            _resultsScreenTimer?.Dispose();
        }

        /// <summary>
        /// The timer is stopped before the base close, so a pending timeout cannot fire and close
        /// the screen a second time after a manual close.
        /// </summary>
        protected override void TryCloseScreen()
        {
            StopResultsScreenTimer();
            base.TryCloseScreen();
        }
    }
}
