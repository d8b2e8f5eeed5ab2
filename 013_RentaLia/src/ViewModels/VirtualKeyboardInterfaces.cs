/*
 * Declares the on-screen keyboard's contracts. ICommandSet describes one page as ten plain Action
 * and caption pairs, and IVirtualKeyboardModel exposes the same ten keys as bindable ICommand
 * members plus six fixed keys and a CommandSetIndex. IGiftRedeemMaxViewModel adds no members, so
 * it differs from the base screen contract only as a distinct type.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace RentaLia.ViewModels
{
    /// <summary>
    /// One page of the on-screen keyboard: what each of the ten keys sends and shows.
    /// </summary>
    public interface ICommandSet
    {
        /// <summary>
        /// Keys come in pairs: the Action a key runs and the caption it shows, numbered One to Ten
        /// in the same order as the keyboard model's keys.
        /// </summary>
        Action OneCommand { get; }
        string OneText { get; }
        Action TwoCommand { get; }
        string TwoText { get; }
        Action ThreeCommand { get; }
        string ThreeText { get; }
        Action FourCommand { get; }
        string FourText { get; }
        Action FiveCommand { get; }
        string FiveText { get; }
        Action SixCommand { get; }
        string SixText { get; }
        Action SevenCommand { get; }
        string SevenText { get; }
        Action EightCommand { get; }
        string EightText { get; }
        Action NineCommand { get; }
        string NineText { get; }
        Action TenCommand { get; }
        string TenText { get; }
    }

    /// <summary>The on-screen keyboard the keyboard view binds to.</summary>
    public interface IVirtualKeyboardModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The ten numbered keys mirror ICommandSet's pairs, but as ICommand so the view's buttons
        /// can bind to them directly.
        /// </summary>
        ICommand OneCommand { get; }
        string OneText { get; }
        ICommand TwoCommand { get; }
        string TwoText { get; }
        ICommand ThreeCommand { get; }
        string ThreeText { get; }
        ICommand FourCommand { get; }
        string FourText { get; }
        ICommand FiveCommand { get; }
        string FiveText { get; }
        ICommand SixCommand { get; }
        string SixText { get; }
        ICommand SevenCommand { get; }
        string SevenText { get; }
        ICommand EightCommand { get; }
        string EightText { get; }
        ICommand NineCommand { get; }
        string NineText { get; }
        ICommand TenCommand { get; }
        string TenText { get; }
        /// <summary>
        /// These six keys have commands but no text members, so the model supplies no captions for
        /// them.
        /// </summary>
        ICommand AlphaCommand { get; }
        ICommand SpaceCommand { get; }
        ICommand EnterCommand { get; }
        ICommand PeriodCommand { get; }
        ICommand BackCommand { get; }
        ICommand ClearCommand { get; }
        /// <summary>
        /// The only settable member, so it is the one value a bound view can write back;
        /// INotifyPropertyChanged lets bound views follow a change to it.
        /// </summary>
        int CommandSetIndex { get; set; }
    }

    /// <summary>The gift "redeem max" screen (redeems up to the card's balance).</summary>
    public interface IGiftRedeemMaxViewModel : Interfaces.IBritetecScreenViewModel
    {
    }
}
