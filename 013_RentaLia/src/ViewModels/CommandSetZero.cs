/*
 * Supplies the digit page of the on-screen keyboard, which VirtualKeyboardModel shows first
 * because it is index 0 of its list and the constructor loads that index. Each Command getter
 * returns a new lambda calling VirtualKeyUtility.SendKey with a top-row digit key, and each Text
 * getter returns the digit as its caption. Digit keys take the default branch of SendKey, so the
 * character typed is the string KeyConverter produces for the key.
 */
using System;
using ZalraVex.Interface;
using RentaLia.ViewModels;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace RentaLia.ViewModels
{
    /// <summary>
    /// Every slot is filled, and this is the page AlphaCommand lands on again after it passes
    /// CommandSetThree.
    /// </summary>
    public class CommandSetZero : ICommandSet
    {
        public Action OneCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D1); }
        }

        public string OneText
        {
            get { return "1"; }
        }

        public Action TwoCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D2); }
        }

        public string TwoText
        {
            get { return "2"; }
        }

        public Action ThreeCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D3); }
        }

        public string ThreeText
        {
            get { return "3"; }
        }

        public Action FourCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D4); }
        }

        public string FourText
        {
            get { return "4"; }
        }

        public Action FiveCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D5); }
        }

        public string FiveText
        {
            get { return "5"; }
        }

        public Action SixCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D6); }
        }

        public string SixText
        {
            get { return "6"; }
        }

        public Action SevenCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D7); }
        }

        public string SevenText
        {
            get { return "7"; }
        }

        public Action EightCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D8); }
        }

        public string EightText
        {
            get { return "8"; }
        }

        public Action NineCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.D9); }
        }

        public string NineText
        {
            get { return "9"; }
        }

        public Action TenCommand
        {
            // Slot Ten carries zero, so the slots read 1 to 9 followed by 0 instead of starting at
            // 0.
            get { return () => VirtualKeyUtility.SendKey(Key.D0); }
        }

        public string TenText
        {
            get { return "0"; }
        }
    }
}
