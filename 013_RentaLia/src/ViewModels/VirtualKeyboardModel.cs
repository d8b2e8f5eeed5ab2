/*
 * Backs an on-screen keyboard with ten bindable key slots, each a command and a caption, plus
 * fixed Space, Enter, Period, Back and Clear keys. The constructor builds a list of four command
 * sets and copies the one at the current index into the slot properties through SetCommandModel.
 * AlphaCommand advances the index and repeats that copy, so the ten keys cycle through the digits,
 * A to J, K to T and U to Z, then back to the digits. Each slot setter raises PropertyChanged only
 * when its value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using RentaLia.ViewModels;
using ZalraVex.Interface;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;

namespace RentaLia.ViewModels
{
    public class VirtualKeyboardModel : IVirtualKeyboardModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled once in the constructor and never replaced; its order fixes the page sequence,
        /// and its Count is the bound at which CommandSetIndex wraps.
        /// </summary>
        private readonly List<ICommandSet> _commandSets;

        /// <summary>
        /// Can briefly hold Count after AlphaCommand increments it; the CommandSetIndex getter
        /// resets it to 0 before it is used as a list index.
        /// </summary>
        private int _commandSetIndex = 0;

        /// <summary>
        /// Within this class, each slot's command and text fields are written only through their
        /// property setters, so every change passes the equality check and the notification.
        /// </summary>
        private ICommand _oneCommand;
        private string _oneText;
        private ICommand _twoCommand;
        private string _twoText;
        private ICommand _threeCommand;
        private string _threeText;
        private ICommand _fourCommand;
        private string _fourText;
        private ICommand _fiveCommand;
        private string _fiveText;
        private ICommand _sixCommand;
        private string _sixText;
        private ICommand _sevenCommand;
        private string _sevenText;
        private ICommand _eightCommand;
        private string _eightText;
        private ICommand _nineCommand;
        private string _nineText;
        private ICommand _tenCommand;
        private string _tenText;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand OneCommand
        {
            get { return _oneCommand; }
            set
            {
                // A new RelayCommand is built for every filled slot on each page change, so such a
                // value always counts as a change; only null replacing null is skipped.
                if (object.Equals(_oneCommand, value))
                    return;

                _oneCommand = value;
                OnPropertyChanged(nameof(OneCommand));
            }
        }

        public string OneText
        {
            get { return _oneText; }
            set
            {
                // Captions are compared ordinally, so an identical caption, such as an empty one
                // replacing an empty one, raises no event.
                if (string.Equals(_oneText, value, StringComparison.Ordinal))
                    return;

                _oneText = value;
                OnPropertyChanged(nameof(OneText));
            }
        }

        public ICommand TwoCommand
        {
            get { return _twoCommand; }
            set
            {
                if (object.Equals(_twoCommand, value))
                    return;

                _twoCommand = value;
                OnPropertyChanged(nameof(TwoCommand));
            }
        }

        public string TwoText
        {
            get { return _twoText; }
            set
            {
                if (string.Equals(_twoText, value, StringComparison.Ordinal))
                    return;

                _twoText = value;
                OnPropertyChanged(nameof(TwoText));
            }
        }

        public ICommand ThreeCommand
        {
            get { return _threeCommand; }
            set
            {
                if (object.Equals(_threeCommand, value))
                    return;

                _threeCommand = value;
                OnPropertyChanged(nameof(ThreeCommand));
            }
        }

        public string ThreeText
        {
            get { return _threeText; }
            set
            {
                if (string.Equals(_threeText, value, StringComparison.Ordinal))
                    return;

                _threeText = value;
                OnPropertyChanged(nameof(ThreeText));
            }
        }

        public ICommand FourCommand
        {
            get { return _fourCommand; }
            set
            {
                if (object.Equals(_fourCommand, value))
                    return;

                _fourCommand = value;
                OnPropertyChanged(nameof(FourCommand));
            }
        }

        public string FourText
        {
            get { return _fourText; }
            set
            {
                if (string.Equals(_fourText, value, StringComparison.Ordinal))
                    return;

                _fourText = value;
                OnPropertyChanged(nameof(FourText));
            }
        }

        public ICommand FiveCommand
        {
            get { return _fiveCommand; }
            set
            {
                if (object.Equals(_fiveCommand, value))
                    return;

                _fiveCommand = value;
                OnPropertyChanged(nameof(FiveCommand));
            }
        }

        public string FiveText
        {
            get { return _fiveText; }
            set
            {
                if (string.Equals(_fiveText, value, StringComparison.Ordinal))
                    return;

                _fiveText = value;
                OnPropertyChanged(nameof(FiveText));
            }
        }

        public ICommand SixCommand
        {
            get { return _sixCommand; }
            set
            {
                if (object.Equals(_sixCommand, value))
                    return;

                _sixCommand = value;
                OnPropertyChanged(nameof(SixCommand));
            }
        }

        public string SixText
        {
            get { return _sixText; }
            set
            {
                if (string.Equals(_sixText, value, StringComparison.Ordinal))
                    return;

                _sixText = value;
                OnPropertyChanged(nameof(SixText));
            }
        }

        /// <summary>
        /// Slots Seven through Ten become null on the U to Z page because CommandSetThree gives
        /// them no action, which leaves those bound keys with no command to run.
        /// </summary>
        public ICommand SevenCommand
        {
            get { return _sevenCommand; }
            set
            {
                if (object.Equals(_sevenCommand, value))
                    return;

                _sevenCommand = value;
                OnPropertyChanged(nameof(SevenCommand));
            }
        }

        public string SevenText
        {
            get { return _sevenText; }
            set
            {
                if (string.Equals(_sevenText, value, StringComparison.Ordinal))
                    return;

                _sevenText = value;
                OnPropertyChanged(nameof(SevenText));
            }
        }

        public ICommand EightCommand
        {
            get { return _eightCommand; }
            set
            {
                if (object.Equals(_eightCommand, value))
                    return;

                _eightCommand = value;
                OnPropertyChanged(nameof(EightCommand));
            }
        }

        public string EightText
        {
            get { return _eightText; }
            set
            {
                if (string.Equals(_eightText, value, StringComparison.Ordinal))
                    return;

                _eightText = value;
                OnPropertyChanged(nameof(EightText));
            }
        }

        public ICommand NineCommand
        {
            get { return _nineCommand; }
            set
            {
                if (object.Equals(_nineCommand, value))
                    return;

                _nineCommand = value;
                OnPropertyChanged(nameof(NineCommand));
            }
        }

        public string NineText
        {
            get { return _nineText; }
            set
            {
                if (string.Equals(_nineText, value, StringComparison.Ordinal))
                    return;

                _nineText = value;
                OnPropertyChanged(nameof(NineText));
            }
        }

        public ICommand TenCommand
        {
            get { return _tenCommand; }
            set
            {
                if (object.Equals(_tenCommand, value))
                    return;

                _tenCommand = value;
                OnPropertyChanged(nameof(TenCommand));
            }
        }

        public string TenText
        {
            get { return _tenText; }
            set
            {
                if (string.Equals(_tenText, value, StringComparison.Ordinal))
                    return;

                _tenText = value;
                OnPropertyChanged(nameof(TenText));
            }
        }

        /// <summary>
        /// Each read returns a new RelayCommand. Its action increments the raw field instead of
        /// going through the CommandSetIndex setter, so no CommandSetIndex or AlphaCommand change
        /// is announced, and the page changes only through the slot properties that SetCommandModel
        /// assigns. Example with four sets: index 3 becomes 4, the getter resets it to 0, and the
        /// digit page is loaded.
        /// </summary>
        public ICommand AlphaCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        _commandSetIndex++;
                        SetCommandModel();
                    },
                    false);
            }
        }

        /// <summary>
        /// Space goes to the composition branch of SendKey and types a single blank into the
        /// focused element.
        /// </summary>
        public ICommand SpaceCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        VirtualKeyUtility.SendKey(Key.Space);
                    },
                    false);
            }
        }

        /// <summary>
        /// Key.Enter is the same WPF value as Key.Return, so SendKey raises it as a KeyDown event
        /// on the focused element.
        /// </summary>
        public ICommand EnterCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        VirtualKeyUtility.SendKey(Key.Enter);
                    },
                    false);
            }
        }

        /// <summary>
        /// SendKey treats Key.Decimal as a special case and types a period instead of the key's
        /// converted name.
        /// </summary>
        public ICommand PeriodCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        VirtualKeyUtility.SendKey(Key.Decimal);
                    },
                    false);
            }
        }

        /// <summary>
        /// Back is raised as a KeyDown event instead of being typed, so the focused control handles
        /// the deletion itself.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        VirtualKeyUtility.SendKey(Key.Back);
                    },
                    false);
            }
        }

        /// <summary>
        /// Clears the focused element directly instead of sending keys. The TextBox test compares
        /// exact types, so a class derived from TextBox is not matched, while the PasswordBox test
        /// uses is and also accepts derived types. Any other focused element, or no focus at all,
        /// is left unchanged.
        /// </summary>
        public ICommand ClearCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        System.Windows.IInputElement elementWithFocus = Keyboard.FocusedElement;

                        if (elementWithFocus != null)
                        {
                            if (elementWithFocus.GetType() == typeof(System.Windows.Controls.TextBox))
                            {
                                var textBox = (System.Windows.Controls.TextBox)elementWithFocus;
                                textBox.Clear();
                            }
                            else if (elementWithFocus is System.Windows.Controls.PasswordBox)
                            {
                                var passwordBox = (System.Windows.Controls.PasswordBox)elementWithFocus;
                                passwordBox.Clear();
                            }
                        }
                    },
                    false);
            }
        }

        /// <summary>
        /// The getter keeps the index inside 0 to Count - 1 by resetting an index equal to Count
        /// to 0. It only handles an index one past the end, which is all AlphaCommand can produce.
        /// A larger value set through the setter is not wrapped.
        /// </summary>
        public int CommandSetIndex
        {
            get
            {
                if (_commandSetIndex == _commandSets.Count)
                    _commandSetIndex = 0;

                return _commandSetIndex;
            }
            // Stores the value and announces both CommandSetIndex and AlphaCommand, but does not
            // call SetCommandModel, so the ten slots keep showing the previous page until
            // something else reloads them.
            set
            {
                if (_commandSetIndex == value)
                    return;

                _commandSetIndex = value;
                OnPropertyChanged(nameof(AlphaCommand));
                OnPropertyChanged(nameof(CommandSetIndex));

            }
        }

        /// <summary>
        /// PopulateCommandSets must run before SetCommandModel, because SetCommandModel reads the
        /// list through CommandSetIndex; the index is 0 at this point, so the digit page is shown
        /// first.
        /// </summary>
        public VirtualKeyboardModel()
        {
            _commandSets = PopulateCommandSets();
            SetCommandModel();
         }

        /// <summary>
        /// Copies the current set into the slots: each non-null action is wrapped in a new
        /// RelayCommand, and each null stays null, so a slot without an action exposes no command.
        /// Reading CommandSetIndex here, not the field, is what performs the wrap from Count back
        /// to 0.
        /// </summary>
        private void SetCommandModel()
        {
            var commandSet = _commandSets[CommandSetIndex];

            // Example: on CommandSetThree, slot One gets a RelayCommand that sends U and the
            // caption U, while slot Seven gets null and an empty caption.
            OneCommand = commandSet.OneCommand != null ? new RelayCommand(commandSet.OneCommand, false) : null;
            OneText = commandSet.OneText;

            TwoCommand = commandSet.TwoCommand != null ? new RelayCommand(commandSet.TwoCommand, false) : null;
            TwoText = commandSet.TwoText;

            ThreeCommand = commandSet.ThreeCommand != null ? new RelayCommand(commandSet.ThreeCommand, false) : null;
            ThreeText = commandSet.ThreeText;

            FourCommand = commandSet.FourCommand != null ? new RelayCommand(commandSet.FourCommand, false) : null;
            FourText = commandSet.FourText;

            FiveCommand = commandSet.FiveCommand != null ? new RelayCommand(commandSet.FiveCommand, false) : null;
            FiveText = commandSet.FiveText;

            SixCommand = commandSet.SixCommand != null ? new RelayCommand(commandSet.SixCommand, false) : null;
            SixText = commandSet.SixText;

            SevenCommand = commandSet.SevenCommand != null ? new RelayCommand(commandSet.SevenCommand, false) : null;
            SevenText = commandSet.SevenText;

            EightCommand = commandSet.EightCommand != null ? new RelayCommand(commandSet.EightCommand, false) : null;
            EightText = commandSet.EightText;

            NineCommand = commandSet.NineCommand != null ? new RelayCommand(commandSet.NineCommand, false) : null;
            NineText = commandSet.NineText;

            TenCommand = commandSet.TenCommand != null ? new RelayCommand(commandSet.TenCommand, false) : null;
            TenText = commandSet.TenText;
        }

        /// <summary>
        /// The order of this list is the paging order: index 0 holds the digits, 1 holds A to J, 2
        /// holds K to T and 3 holds U to Z.
        /// </summary>
        private static List<ICommandSet> PopulateCommandSets()
        {
            return new List<ICommandSet>
            {
                new CommandSetZero(),
                new CommandSetOne(),
                new CommandSetTwo(),
                new CommandSetThree()
            };
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
