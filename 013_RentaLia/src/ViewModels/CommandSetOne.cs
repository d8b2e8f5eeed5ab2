/*
 * Supplies the second page of the on-screen keyboard, the letters A through J, as ten slots, each
 * pairing an action with a caption. Each Command getter builds a fresh lambda that calls
 * VirtualKeyUtility.SendKey with one letter key, and the matching Text getter returns that letter
 * as the key's caption. VirtualKeyboardModel keeps this set at index 1 of its list and copies its
 * slots into its own bindable properties when the index reaches it.
 */
using System;
using ZalraVex.Interface;
using RentaLia.ViewModels;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace RentaLia.ViewModels
{
    /// <summary>
    /// Every slot has a non-null action, so all ten keys are active while this page is shown, and
    /// each letter key takes the default branch of SendKey and is typed as text.
    /// </summary>
    public class CommandSetOne : ICommandSet
    {
        public Action OneCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.A); }
        }

        public string OneText
        {
            get { return "A"; }
        }

        public Action TwoCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.B); }
        }

        public string TwoText
        {
            get { return "B"; }
        }

        public Action ThreeCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.C); }
        }

        public string ThreeText
        {
            get { return "C"; }
        }

        public Action FourCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D); }
        }

        public string FourText
        {
            get { return "D"; }
        }

        public Action FiveCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.E); }
        }

        public string FiveText
        {
            get { return "E"; }
        }

        public Action SixCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.F); }
        }

        public string SixText
        {
            get { return "F"; }
        }

        public Action SevenCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.G); }
        }

        public string SevenText
        {
            get { return "G"; }
        }

        public Action EightCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.H); }
        }

        public string EightText
        {
            get { return "H"; }
        }

        public Action NineCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.I); }
        }

        public string NineText
        {
            get { return "I"; }
        }

        public Action TenCommand
        {
            // Slot Ten ends this run at J, and CommandSetTwo picks up at K in its slot One.
            get { return () => VirtualKeyUtility.SendKey(Key.J); }
        }

        public string TenText
        {
            get { return "J"; }
        }
    }
}
