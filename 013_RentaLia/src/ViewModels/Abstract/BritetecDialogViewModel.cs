/*
 * Serves as a base for dialog view models. It holds the IEasyIntegrator and fills VersionInfo from
 * its SetupQuickInfo in the constructor. It exposes bindable properties for the dialog's result,
 * title, icon, title colour, content and context views, and three buttons (progress, action,
 * regress), each a label paired with a command. Every setter is public, compares against the
 * stored value and raises a change notification only on a real change. Dispose unregisters this
 * instance from MessageBus.
 */
namespace RentaLia.ViewModels.Abstract
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using FentaNix;
    using ZalraVex.Interface;
    using RentaLia.Interfaces;
    using JetBrains.Annotations;
    using Messaging;

    [UsedImplicitly]
    public abstract class BritetecDialogViewModel : WindowedViewModel, IBritetecDialogViewModel
    {
        #region Fields & Properties

        /// <summary>
        /// Relative image paths for an info, a choice and a warning icon; Icon is a plain string,
        /// so any of them can be assigned to it.
        /// </summary>
        protected const string InfoIconPath = "Images/Blue_Info_Icon.png";
        protected const string SelectionIconPath = "Images/Choice_Icon.png";
        protected const string WarningIconPath = "Images/Exclamation_Icon.png";
        protected readonly IEasyIntegrator EasyIntegrator;
        [CanBeNull] private bool? _DialogResult;
        [CanBeNull] private string _Icon;
        [CanBeNull] private string _Title;
        private bool _IsWarning;
        [CanBeNull] private Brush _TitleColor;
        [CanBeNull] private object _ContentControl;
        [CanBeNull] private IView _ContextControl;
        [CanBeNull] private string _VersionInfo;
        [CanBeNull] private string _ProgressButtonLabel;
        [CanBeNull] private ICommand _ProgressButtonCommand;
        [CanBeNull] private string _ActionButtonLabel;
        [CanBeNull] private ICommand _ActionButtonCommand;
        [CanBeNull] private string _RegressButtonLabel;
        [CanBeNull] private ICommand _RegressButtonCommand;
        [CanBeNull] private string _DialogOptionInfo;

        #endregion

        #region Constructors

        /// <summary>
        /// VersionInfo is set through its property rather than its field, so a change notification
        /// is raised unless SetupQuickInfo is null.
        /// </summary>
        protected BritetecDialogViewModel(Dispatcher dispatcher, [NotNull] IEasyIntegrator easyIntegrator) : base(dispatcher)
        {
            EasyIntegrator = easyIntegrator;
            VersionInfo = easyIntegrator.SetupQuickInfo;
        }
        #endregion

        #region Base Overrides

        /// <summary>
        /// The override does only one thing: MessageBus.UnRegister for this instance.
        /// </summary>
        public override void Dispose()
        {
            MessageBus.UnRegister(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// DialogResult has three states. Equals on nullable values treats two nulls, or two equal
        /// values, as the same, so setting null twice or true twice raises nothing, while null to
        /// false raises a notification.
        /// </summary>
        [CanBeNull]
        public bool? DialogResult
        {
            get => _DialogResult;
            set
            {
                if (Equals(_DialogResult, value)) return;
                _DialogResult = value;
                OnPropertyChanged(Cr.DialogResult);
            }
        }

        [CanBeNull]
        public string Icon
        {
            get => _Icon;
            set
            {
                if (string.Equals(_Icon, value, StringComparison.Ordinal)) return;
                _Icon = value;
                OnPropertyChanged(Cr.Icon);
            }
        }

        [CanBeNull]
        public string Title
        {
            get => _Title;
            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal)) return;
                _Title = value;
                OnPropertyChanged(Cr.Title);
            }
        }

        /// <summary>
        /// IsWarning and TitleColor are separate properties; setting one does not change the other.
        /// </summary>
        public bool IsWarning
        {
            get => _IsWarning;
            set
            {
                if (_IsWarning == value) return;
                _IsWarning = value;
                OnPropertyChanged(Cr.IsWarning);
            }
        }


        /// <summary>
        /// Change detection uses object.Equals on the brush.
        /// </summary>
        [CanBeNull]
        public Brush TitleColor
        {
            get => _TitleColor;
            set
            {
                if (Equals(_TitleColor, value)) return;
                _TitleColor = value;
                OnPropertyChanged(Cr.TitleColor);
            }
        }


        /// <summary>
        /// Typed as object, so any view or view model can be placed here. ContextControl below is
        /// restricted to IView.
        /// </summary>
        [CanBeNull]
        public object ContentControl
        {
            get => _ContentControl;
            set
            {
                if (Equals(_ContentControl, value)) return;
                _ContentControl = value;
                OnPropertyChanged(Cr.ContentControl);
            }
        }

        [CanBeNull]
        public IView ContextControl
        {
            get => _ContextControl;
            set
            {
                if (Equals(_ContextControl, value)) return;
                _ContextControl = value;
                OnPropertyChanged(Cr.ContextControl);
            }
        }

        [CanBeNull]
        public string VersionInfo
        {
            get => _VersionInfo;
            set
            {
                if (string.Equals(_VersionInfo, value, StringComparison.Ordinal)) return;
                _VersionInfo = value;
                OnPropertyChanged(Cr.VersionInfo);
            }
        }

        /// <summary>
        /// The progress, action and regress buttons each pair a label with a command. Label and
        /// command notify separately, so setting both raises two notifications.
        /// </summary>
        [CanBeNull]
        public string ProgressButtonLabel
        {
            get => _ProgressButtonLabel;
            set
            {
                if (string.Equals(_ProgressButtonLabel, value, StringComparison.Ordinal)) return;
                _ProgressButtonLabel = value;
                OnPropertyChanged(Cr.ProgressButtonLabel);
            }
        }

        [CanBeNull]
        public ICommand ProgressButtonCommand
        {
            get => _ProgressButtonCommand;
            set
            {
                if (Equals(_ProgressButtonCommand, value)) return;
                _ProgressButtonCommand = value;
                OnPropertyChanged(Cr.ProgressButtonCommand);
            }
        }

        [CanBeNull]
        public string ActionButtonLabel
        {
            get => _ActionButtonLabel;
            set
            {
                if (string.Equals(_ActionButtonLabel, value, StringComparison.Ordinal)) return;
                _ActionButtonLabel = value;
                OnPropertyChanged(Cr.ActionButtonLabel);
            }
        }

        [CanBeNull]
        public ICommand ActionButtonCommand
        {
            get => _ActionButtonCommand;
            set
            {
                if (Equals(_ActionButtonCommand, value)) return;
                _ActionButtonCommand = value;
                OnPropertyChanged(Cr.ActionButtonCommand);
            }
        }

        [CanBeNull]
        public string RegressButtonLabel
        {
            get => _RegressButtonLabel;
            set
            {
                if (string.Equals(_RegressButtonLabel, value, StringComparison.Ordinal)) return;
                _RegressButtonLabel = value;
                OnPropertyChanged(Cr.RegressButtonLabel);
            }
        }

        [CanBeNull]
        public ICommand RegressButtonCommand
        {
            get => _RegressButtonCommand;
            set
            {
                if (Equals(_RegressButtonCommand, value)) return;
                _RegressButtonCommand = value;
                OnPropertyChanged(Cr.RegressButtonCommand);
            }
        }

        /// <summary>
        /// Uses the same ordinal, notify-on-change rule as the other strings.
        /// </summary>
        [CanBeNull]
        public string DialogOptionInfo
        {
            get => _DialogOptionInfo;
            set
            {
                if (string.Equals(_DialogOptionInfo, value, StringComparison.Ordinal)) return;
                _DialogOptionInfo = value;
                OnPropertyChanged(Cr.DialogOptionInfo);
            }
        }

        #endregion

    }
}
