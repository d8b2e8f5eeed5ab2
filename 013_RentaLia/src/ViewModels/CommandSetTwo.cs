/*
 * Supplies the third page of the on-screen keyboard, the letters K through T, as ten slots, each
 * pairing an action with a caption. Every Command getter returns a new lambda calling
 * VirtualKeyUtility.SendKey with one letter key, and its Text getter returns the same letter.
 * VirtualKeyboardModel places this set at index 2, reached by pressing AlphaCommand twice from the
 * digit page.
 */
using System;
using ZalraVex.Interface;
using RentaLia.ViewModels;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace RentaLia.ViewModels
{
    /// <summary>
    /// All ten slots are filled, so unlike CommandSetThree no key on this page is left without a
    /// command or caption.
    /// </summary>
    public class CommandSetTwo : ICommandSet
    {
        public Action OneCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.K); }
        }

        public string OneText
        {
            get { return "K"; }
        }

        public Action TwoCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.L); }
        }

        public string TwoText
        {
            get { return "L"; }
        }

        public Action ThreeCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.M); }
        }

        public string ThreeText
        {
            get { return "M"; }
        }

        public Action FourCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.N); }
        }

        public string FourText
        {
            get { return "N"; }
        }

        public Action FiveCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.O); }
        }

        public string FiveText
        {
            get { return "O"; }
        }

        public Action SixCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.P); }
        }

        public string SixText
        {
            get { return "P"; }
        }

        public Action SevenCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.Q); }
        }

        public string SevenText
        {
            get { return "Q"; }
        }

        public Action EightCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.R); }
        }

        public string EightText
        {
            get { return "R"; }
        }

        public Action NineCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.S); }
        }

        public string NineText
        {
            get { return "S"; }
        }

        public Action TenCommand
        {
            // T closes this set in slot Ten; the remaining six letters, U to Z, sit in
            // CommandSetThree, which fills only six slots.
            get { return () => VirtualKeyUtility.SendKey(Key.T); }
        }

        public string TenText
        {
            get { return "T"; }
        }
    }
}
