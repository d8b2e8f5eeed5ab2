/*
 * Card entry box with a masked editor and a manual editor, backed by bindable CardData,
 * SwipePattern and two command properties. On focus it moves to the masked editor when CardData
 * matches SwipePattern, and to the manual editor otherwise. Each editor takes keyboard focus with
 * the caret at the end when it becomes visible. EnterPressedCommand defers its check to a
 * background dispatcher pass and runs OnEnterCommand only when no later Enter arrived and CardData
 * is unchanged. Losing focus runs CardEntryStoppedCommand.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;

namespace RentaLia
{
    /// <summary>
    /// Interaction logic for CreditCardInputBox.xaml
    /// </summary>
    public partial class CreditCardInputBox
    {
        public static readonly DependencyProperty CardDataProperty = DependencyProperty.Register(
            "CardData", typeof(string), typeof(CreditCardInputBox), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty OnEnterCommandProperty =
            DependencyProperty.Register("OnEnterCommand", typeof(ICommand), typeof(CreditCardInputBox),
                new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty SwipePatternProperty = DependencyProperty.Register(
            nameof(SwipePattern), typeof(Regex), typeof(CreditCardInputBox));

        public static readonly DependencyProperty CardEntryStoppedCommandProperty = DependencyProperty.Register(
            nameof(CardEntryStoppedCommand), typeof(ICommand), typeof(CreditCardInputBox), new PropertyMetadata(default(ICommand)));

        public ICommand EnterPressedCommand { get; set; }
        /// <summary>
        /// Token for the most recent Enter press; each press replaces it, so only the latest queued
        /// check can match.
        /// </summary>
        private Guid _currentEnterId = Guid.Empty;

        public CreditCardInputBox()
        {
            // Assigned before InitializeComponent so the command already exists when XAML bindings
            // to it are set up.
            EnterPressedCommand = new RelayCommand(EnterPressed);
            InitializeComponent();
        }

        public string CardData
        {
            get { return (string) GetValue(CardDataProperty); }
            set { SetValue(CardDataProperty, value); }
        }

        public ICommand OnEnterCommand
        {
            get { return (ICommand) GetValue(OnEnterCommandProperty); }
            set { SetValue(OnEnterCommandProperty, value); }
        }

        public Regex SwipePattern
        {
            get { return (Regex) GetValue(SwipePatternProperty); }
            set { SetValue(SwipePatternProperty, value); }
        }

        private void Password_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A missing or non-bool new value counts as hidden, so nothing happens.
            var visible = e.NewValue as bool? ?? false;
            if (visible)
            {
                Keyboard.Focus(MaskedCardData);
                // The non-public Select method is found by reflection; start int.MaxValue with
                // length 0 puts the caret after the text, and if the method is absent focus is set
                // without moving the caret.
                var method = MaskedCardData.GetType().GetMethod("Select",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (method != null) method.Invoke(MaskedCardData, new object[] {int.MaxValue, 0});
            }
        }

        private void ManualCardData_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var visible = e.NewValue as bool? ?? false;
            if (visible)
            {
                // int.MaxValue is clamped to the text length, putting the caret after the last
                // character.
                ManualCardData.CaretIndex = int.MaxValue;
                Keyboard.Focus(ManualCardData);
            }
        }

        private void CreditCardInputBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Null CardData counts as empty. A null SwipePattern or a failed match both give a
            // non-true result and send focus to the manual editor, so with no pattern even swiped
            // data goes there.
            string data = CardData ?? "";
            if (SwipePattern?.IsMatch(data) != true)
            {
                ManualCardData.Focus();
            }
            else
            {
                MaskedCardData.Focus();
            }
        }

        private void EnterPressed()
        {
            var currentCardData = CardData;
            // Example: two presses before the queue drains set two ids; the first callback sees
            // the second id and does nothing, and only the second continues.
            var targetEnterId = Guid.NewGuid();
            _currentEnterId = targetEnterId;
            // Background priority runs after pending input and binding work, so CardData reflects
            // the latest typing when compared.
            this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        
                        if (_currentEnterId == targetEnterId)
                        {
                            var newCardData = CardData;
                            // Skipped when CardData was null at press time or changed before the
                            // callback ran.
                            if (currentCardData != null && currentCardData.Equals(newCardData))
                            {
                                if (OnEnterCommand != null)
                                    OnEnterCommand.Execute(null);
                            }
                        }
                    }), DispatcherPriority.Background
                );
        }
        
        public ICommand CardEntryStoppedCommand
        {
            get => (ICommand) GetValue(CardEntryStoppedCommandProperty);
            set => SetValue(CardEntryStoppedCommandProperty, value);
        }

        private void CreditCardInputBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (CardEntryStoppedCommand != null)
            {
                CardEntryStoppedCommand.Execute(null);
            }
        }
    }
}
