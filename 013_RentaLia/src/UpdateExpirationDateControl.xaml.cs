/*
 * Code-behind for a WPF expiration-date input control: its text box sends key presses to the
 * shared FocusHelper key handler and refuses typed text that IsNumeric rejects.
 */
using ZalraVex.Interface;
using System;
using System.Windows;
using System.Windows.Input;
using RentaLia.Interfaces;

namespace RentaLia
{
    /// <summary>
    ///     Interaction logic for UpdateExpirationDateControl.xaml
    /// </summary>
    public partial class UpdateExpirationDateControl : IUpdateExpirationDateControl
    {
        #region Constructor

        public UpdateExpirationDateControl()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because that call is what creates
            // tbExpirationDate.
            tbExpirationDate.KeyDown += FocusHelper.Window_KeyDown;
        }

        #endregion Constructor

        #region tbExpirationDate

        private void TbExpirationDate_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled in the preview stage stops the typed text from being inserted into
            // the box.
            e.Handled = !e.Text.IsNumeric();
        }

        #endregion tbExpirationDate
        
        #region IDisposable Support

        public void Dispose()
        {
        }
        #endregion IDisposable Support
    }
}
