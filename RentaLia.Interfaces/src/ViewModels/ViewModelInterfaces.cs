/*
 * Declares the contracts that views bind to. IViewModel makes each view model disposable; windowed
 * view models add close and activate events and a test-mode flag. Screen view models add focus
 * movement, a result, a closing command and virtual-keyboard state, and dialog view models build
 * on IBritetecDialogViewModel. Many interfaces add no members, so the type alone tells one screen,
 * panel or dialog from another; the panel interfaces expose the models that hold their fields.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using RentaLia.Interfaces.Models;

namespace RentaLia.Interfaces
{
    /// <summary>Every view model; disposing it ends its message subscriptions.</summary>
    public interface IViewModel : IDisposable
    {
    }

    /// <summary>A view model that drives a window of its own.</summary>
    public interface IWindowedViewModel : IViewModel
    {
        /// <summary>
        /// Raised with the view model as sender; the CloseScreen and ActivateWindow delegates take
        /// only that sender.
        /// </summary>
        event CloseScreen CloseScreen;
        event ActivateWindow ActivateWindow;
        bool InTestMode { get; set; }
    }

    /// <summary>The view model of a transaction screen (BritetecScreen).</summary>
    public interface IBritetecScreenViewModel : IWindowedViewModel
    {
        event MoveNextFocus MoveNextFocus;
        bool? WindowResult { get; }
        ICommand WindowClosingCommand { get; }
        bool AllowVirtualKeyboard { get; }
        bool ShowVirtualKeyboard { get; }
        /// <summary>
        /// The only settable keyboard member, so a view's toggle can write its state back;
        /// AllowVirtualKeyboard and ShowVirtualKeyboard are read-only here.
        /// </summary>
        bool VirtualKeyboardToggled { get; set; }
    }

    // Transaction screens: each is a screen view model the factories hand to BritetecScreen.
    public interface ICardScreenBaseViewModel : IBritetecScreenViewModel { }
    /// <summary>
    /// Each screen interface adds nothing, so an implementation owes exactly the
    /// IBritetecScreenViewModel members.
    /// </summary>
    public interface IAchScreenViewModel : IBritetecScreenViewModel { }
    public interface ICardScreenViewModel : IBritetecScreenViewModel { }
    public interface IDebitSaleViewModel : IBritetecScreenViewModel { }
    public interface IDebitReturnViewModel : IBritetecScreenViewModel { }
    public interface IGiftRedeemViewModel : IBritetecScreenViewModel { }
    public interface IGiftAddValueViewModel : IBritetecScreenViewModel { }
    public interface IGiftBalanceViewModel : IBritetecScreenViewModel { }
    public interface IGiftVoidViewModel : IBritetecScreenViewModel { }
    public interface IShowSignatureViewModel : IBritetecScreenViewModel { }
    public interface IGetSignatureViewModel : IBritetecScreenViewModel { }
    public interface IAchSaleViewModel : IBritetecScreenViewModel { }
    public interface IAchReturnViewModel : IBritetecScreenViewModel { }
    public interface IEmvScreenViewModel : IBritetecScreenViewModel { }
    public interface ICreditSaveCardViewModel : IBritetecScreenViewModel { }
    public interface IUpdatePaymentsViewModel : IBritetecScreenViewModel { }
    public interface ICustomerTransactionViewModel : IBritetecScreenViewModel { }
    public interface IResultsWindowViewModel : IBritetecScreenViewModel { }

    // Entry panels.
    public interface ILevel2TaxViewModel
    {
        /// <summary>
        /// ILevel2TaxViewModel derives from no interface, so unlike the other panels it carries no
        /// Dispose and only exposes the tax model.
        /// </summary>
        Level2TaxModel TaxModel { get; }
    }

    public interface ICardEntryViewModel : IViewModel
    {
        CardEntryModel CardEntryModel { get; }
        SavedPaymentsModel PaymentsModel { get; }
        ICommand VoiceAuthCheckedCommand { get; }
        /// <summary>
        /// The only settable command in this interface, so code outside the panel can supply it.
        /// </summary>
        ICommand MoveFocusCommand { get; set; }
        ICommand CardEnteredCommand { get; }
    }

    /// <summary>
    /// The gift and smart-device panels add nothing to the card panel's members.
    /// </summary>
    public interface IGiftCardEntryViewModel : ICardEntryViewModel { }
    public interface ISmartDeviceCardEntryViewModel : ICardEntryViewModel { }
    public interface ICheckEntryViewModel : IViewModel { }

    public interface ISignatureViewModel : IViewModel
    {
        SignatureModel SignatureModel { get; set; }
    }

    public interface IResultsViewModel : IViewModel { }
    public interface ISaleSummaryViewModel : IViewModel { }
    public interface ICustomerInfoViewModel : IViewModel { }
    public interface IPaymentMethodSelectionViewModel : IViewModel { }
    public interface ISavedPaymentMethodsGridViewModel : IViewModel { }

    // Dialogs.
    /// <summary>A dialog whose content is a message text.</summary>
    public interface IDialogMessageViewModel : IBritetecDialogViewModel
    {
        string Message { get; set; }
    }

    public interface IBritetecQuestionDialogViewModel : IBritetecDialogViewModel
    {
        /// <summary>
        /// new hides the read-only Title of IBritetecDialogViewModel with a settable one; a single
        /// public Title property with a getter and setter satisfies both.
        /// </summary>
        new string Title { get; set; }
        string Message { get; set; }
        /// <summary>
        /// A plain bool, unlike the nullable DialogResult, so it holds only true or false.
        /// </summary>
        bool Result { get; }
    }

    public interface ICvvResponseDialogViewModel : IBritetecDialogViewModel
    {
        string AvsResponseCode { get; set; }
        string AvsResponseMessage { get; set; }
        string CvvResponseCode { get; set; }
        string CvvResponseMessage { get; set; }
        /// <summary>
        /// Takes Info or ContextualQuestion from DialogType.
        /// </summary>
        void SetDialogType(DialogType type);
    }

    public interface IDebitCreditSelectionViewModel : IBritetecDialogViewModel
    {
        /// <summary>
        /// CreditSale or DebitSale; the property is read-only through this interface.
        /// </summary>
        TransactionType TransactionType { get; }
    }

    public interface IProgressViewModel : IBritetecDialogViewModel { }
    public interface IBatchDetailInfoViewModel : IBritetecDialogViewModel { }

    public interface IUpdateExpirationDateDialogViewModel : IBritetecDialogViewModel
    {
        string ExpirationDate { get; set; }
    }

    public interface IUpdatePaymentNameDialogViewModel : IBritetecDialogViewModel
    {
        string UpdatedName { get; set; }
        string PaymentName { get; set; }
    }
}
