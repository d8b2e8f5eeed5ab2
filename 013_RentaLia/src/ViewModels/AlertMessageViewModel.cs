/*
 * Builds a one-button information dialog. The constructor gives the base dialog a warning icon, an
 * "Information" title, a MessageControl as content and an OK button whose command runs
 * TryCloseScreen, then passes TryActivateWindow to Dispatch at Normal priority. Callers supply the
 * text through Message, Message2 and Message2Color, and each setter raises PropertyChanged only
 * when the value changes.
 */
#pragma warning disable 1591

namespace RentaLia.ViewModels {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using RentaLia.Interfaces;
    using RentaLia.ViewModels.Abstract;
    using RentaLia.Views;
    using GalaSoft.MvvmLight.CommandWpf;
    using ZalraVex.Interface;
    using Messaging;

    public class AlertMessageViewModel : BritetecDialogViewModel, IAlertMessageViewModel {
        [SuppressMessage(
            "ReSharper", "ExplicitCallerInfoArgument")]
        public AlertMessageViewModel(IEasyIntegrator easyIntegrator) 
            : base(Dispatcher.CurrentDispatcher, easyIntegrator) {
                Icon = WarningIconPath;
                Title = "Information";
                ContentControl = new MessageControl();
                IsWarning = true;
                // MvvmLight's second RelayCommand argument is keepTargetAlive; false makes the
                // command hold only a weak reference to TryCloseScreen's target.
                ProgressButtonCommand = new RelayCommand(
                    TryCloseScreen,
                    false);
                ProgressButtonLabel = "OK";
                Dispatch(
                    TryActivateWindow,
                    DispatcherPriority.Normal);
        }

        private string _message;
        public string Message {
            get => _message;
            set {
                // Uses an ordinal comparison, so text that differs only in case counts as a
                // change, while null replaced by null does not.
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private string _message2;
        public string Message2 {
            get => _message2;
            set {
                if (string.Equals(_message2, value, StringComparison.Ordinal))
                    return;
                _message2 = value;
                OnPropertyChanged(nameof(Message2));
            }
        }

        private SolidColorBrush _message2Color;
        public SolidColorBrush Message2Color {
            get => _message2Color;
            set {
                // SolidColorBrush inherits reference equality from DependencyObject, so a new
                // brush of the same colour still raises a notification.
                if (Equals(_message2Color, value))
                    return;
                _message2Color = value;
                OnPropertyChanged(nameof(Message2Color));
            }
        }

    }
}

#pragma warning restore 1591
