/*
 * Code-behind for a WPF payment-name input control that, unlike the expiration-date control,
 * accepts any text and only routes its text box's key presses to the shared FocusHelper key
 * handler.
 */
using ZalraVex.Interface;
using System;
using System.Windows;
using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>
    ///     Interaction logic for UpdatePaymentNameControl.xaml
    /// </summary>
    public partial class UpdatePaymentNameControl : IUpdatePaymentNameControl
    {
        #region Constructor

        public UpdatePaymentNameControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates tbPaymentName.
            tbPaymentName.KeyDown += FocusHelper.Window_KeyDown;
        }

        #endregion Constructor

        
        #region IDisposable Support

        public void Dispose()
        {
        }

        #endregion IDisposable Support
    }
}
