using System;
using System.Windows.Threading;

namespace RentaLia.Interfaces
{
    /// <summary>A view placed inside a screen or dialog; disposing it disposes its view model.</summary>
    public interface IView : IDisposable
    {
    }

    /// <summary>A view bound to a view model of the given kind.</summary>
    public interface IView<out TViewModel> : IView
    {
        TViewModel ViewModel { get; }
    }

    public interface ICardEntryView : IView { }
    public interface IGiftCardEntryView : IView { }
    public interface ISmartDeviceManualEntryView : IView { }
    public interface ICheckEntryView : IView { }
    public interface ISaleSummaryView : IView { }
    public interface IResultsView : IView { }
    public interface ISignatureView : IView { }
    public interface ICustomerInfoView : IView { }
    public interface IPaymentMethodSelectionView : IView { }
    public interface IPaymentMethodsGridView : IView { }
    public interface IUpdateExpirationDateControl : IView { }
    public interface IUpdatePaymentNameControl : IView { }

    /// <summary>The EMV transaction window.</summary>
    public interface IProcessEMV : IDisposable
    {
        bool? ShowDialog();
    }

    /// <summary>The window that charges a known customer.</summary>
    public interface ICustomerTransaction : IDisposable
    {
        bool? ShowDialog();
    }

    /// <summary>The stand-alone results window.</summary>
    public interface IResultsWindow : IDisposable
    {
        bool? ShowDialog();
    }

}
