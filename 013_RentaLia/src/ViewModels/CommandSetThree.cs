/*
 * Supplies the last page of the on-screen keyboard: slots One through Six send the letters U to Z,
 * and slots Seven through Ten carry no action. Each filled Command getter returns a new lambda
 * calling VirtualKeyUtility.SendKey, paired with a Text getter giving the same letter.
 * VirtualKeyboardModel holds this set at index 3, the end of its list, so the next AlphaCommand
 * press wraps back to the digit page.
 */
using System;
using ZalraVex.Interface;
using RentaLia.ViewModels;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace RentaLia.ViewModels
{
    public class CommandSetThree : ICommandSet
    {
        public Action OneCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.U); }
        }

        public string OneText
        {
            get { return "U"; }
        }

        public Action TwoCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.V); }
        }

        public string TwoText
        {
            get { return "V"; }
        }

        public Action ThreeCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.W); }
        }

        public string ThreeText
        {
            get { return "W"; }
        }

        public Action FourCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.X); }
        }

        public string FourText
        {
            get { return "X"; }
        }

        public Action FiveCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.Y); }
        }

        public string FiveText
        {
            get { return "Y"; }
        }

        public Action SixCommand
        {
            get { return () => VirtualKeyUtility.SendKey(Key.Z); }
        }

        public string SixText
        {
            get { return "Z"; }
        }

        public Action SevenCommand
        {
            // A null action marks an unused slot: SetCommandModel turns it into a null ICommand
            // instead of wrapping it, and the empty text leaves that key without a caption.
            get { return null; }
        }

        public string SevenText
        {
            get { return string.Empty; }
        }

        public Action EightCommand
        {
            get { return null; }
        }

        public string EightText
        {
            get { return string.Empty; }
        }

        public Action NineCommand
        {
            get { return null; }
        }

        public string NineText
        {
            get { return string.Empty; }
        }

        public Action TenCommand
        {
            get { return null; }
        }

        public string TenText
        {
            get { return string.Empty; }
        }
    }
}
