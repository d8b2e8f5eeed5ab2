/*
 * Shows a dialog where the user views and edits one customer's recurring payment schedule. The
 * constructor copies the integrator's customer object into labels and inputs, and warns when the
 * customer has no payment method or more than one. Save checks the amount and the payment limit,
 * sends the schedule to the customer as field/value pairs through quickUpdate, and closes the
 * dialog. Closing copies the default payment details and the enabled flag back onto the
 * integrator. A Shutdown message from the bus cancels the transaction and closes the window, and
 * Dispose detaches the window from the bus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ZalraVex.Interface;
using ZalraVex.Interface.UsaEpay;
using Messaging;
using Messaging.Messages;

namespace RentaLia
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class RecurringPayments : Window, IRecurringPayments
    {
        /// <summary>
        /// The integrator holds the state this window shares with the rest of the program. The
        /// constructor reads from it, save writes the schedule through it, and closing writes
        /// payment details back into it.
        /// </summary>
        private readonly IEasyIntegrator _easyIntegrator;

        /// <summary>
        /// Represents a dialog window to add/edit Recurring Payment Schedule
        /// </summary>
        /// <param name="easyIntegrator"></param>
        public RecurringPayments(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            InitializeComponent();
            lblCustomerRef.Content = _easyIntegrator.ConfigFields.PROCESSOR_MIVONO_NET + " Customer: " + _easyIntegrator.Customer.CustomerRef;
            lblCompanyName.Content = _easyIntegrator.Customer.CustomerObject.BillingAddress.Company;
            lblCustomerName.Content = _easyIntegrator.Customer.CustomerObject.BillingAddress.FirstName + " " + _easyIntegrator.Customer.CustomerObject.BillingAddress.LastName;
            lblVersion.Content = HardwareLibrary.EIVersion.GetVersion(false);
            // The processor names are compared case-insensitively. Only the PROCESSOR_MIVONO_NET
            // processor gets the machine name appended.
            lblProcessor.Content = _easyIntegrator.ConfigFields.Processor.ToLower().Equals(_easyIntegrator.ConfigFields.PROCESSOR_MIVONO_NET.ToLower()) 
                ? _easyIntegrator.ConfigFields.Processor + " - " + _easyIntegrator.CommunicationFields.MachineNameIP 
                : _easyIntegrator.ConfigFields.Processor;
            cbEnableRecurrence.IsChecked = _easyIntegrator.Customer.CustomerObject.Enabled;
            cbSchedule.Text = _easyIntegrator.Customer.CustomerObject.Schedule;
            tbAmount.Text = StaticMethods.FormatAsAmount(_easyIntegrator.Customer.CustomerObject.Amount);
            tbDescription.Text = _easyIntegrator.Customer.CustomerObject.Description;
            cbSendEmail.IsChecked = _easyIntegrator.Customer.CustomerObject.SendReceipt;
            // A NumLeft of -1 stands for no limit. The value is parsed with -1 passed as the
            // default, and only 0 or more checks the box. For example, "5" checks the box and
            // copies 5 into the text box, while "-1" leaves the box unchecked and the text box
            // empty.
            cbLimitPayments.IsChecked = StaticMethods.ParseInt(_easyIntegrator.Customer.CustomerObject.NumLeft, -1) >= 0;
            if (cbLimitPayments.IsChecked.Value) tbNumberOfPayments.Text = _easyIntegrator.Customer.CustomerObject.NumLeft;
            dtpNextPayment.SelectedDate = StaticMethods.ParseGatewayDate(_easyIntegrator.Customer.CustomerObject.Next);
            // Sets the count field's starting state here, since it only needs to match the
            // checkbox value just loaded.
            tbNumberOfPayments.IsEnabled = cbLimitPayments.IsChecked.Value;
            // Applied after the stored schedule is copied in, so "Monthly" appears only when the
            // customer has no schedule text.
            if(string.IsNullOrWhiteSpace(cbSchedule.Text)) cbSchedule.Text = "Monthly";
            int paymentMethodsCount = _easyIntegrator.Customer.CustomerObject.PaymentMethods.Length;
            if (paymentMethodsCount <= 0)
            {
                tbWarning.Visibility = Visibility.Visible;
                tbWarning.Text = "There are no Payment Methods for this Customer." + Environment.NewLine + "Recurring Payments Require At Least One Payment Method.";
                    
            }
            // Exactly one payment method shows no warning. With two or more, the text names the
            // card type and payment info that getDefaultPayment returns through its ref arguments.
            if (paymentMethodsCount > 1)
            {
                tbWarning.Visibility = Visibility.Visible;
                string paymentId = "";
                string card_type = "";
                string payment_info = "";
                _easyIntegrator.Customer.getDefaultPayment(ref paymentId, ref card_type, ref payment_info);
                tbWarning.Text = "There are " + paymentMethodsCount + " Payment Methods Defined for this Customer." + Environment.NewLine + "If Enabled, the Default Payment: (" + card_type + ": "
                                 + payment_info + ") will be Used to Process the Scheduled Payment.";
            }

            // A Shutdown message may arrive on another thread. Close is called directly only when
            // the dispatcher grants access, otherwise it is queued on the UI thread.
            // CancelTransaction is sent first in both cases.
            MessageBus.Receive<Shutdown>(this, _ =>
            {
                MessageBus.Send(new CancelTransaction());
                if (Dispatcher.CheckAccess()) Close();
                else Dispatcher.BeginInvoke((Action)Close);
            });
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //Save the customer
            try
            {
                //Recurring Payments Schedule
                var fvList = new List<FieldValue>
                {
                    new FieldValue {Field = "Enabled", Value = cbEnableRecurrence.IsChecked.Value.ToString()},
                    new FieldValue {Field = "Schedule", Value = cbSchedule.Text}
                };
                // A zero or negative amount is rejected only while recurrence is enabled, so a
                // disabled schedule saves with any amount. The error is shown and the dialog stays
                // open with the focus on the field.
                if (StaticMethods.ParseAmount(tbAmount.Text) <= 0 && cbEnableRecurrence.IsChecked.Value)
                {
                    tbAmount.Focus();
                    MessageBus.Send(new ShowException { Exception = new Exception("Invalid Amount") });
                    return;
                }
                fvList.Add(new FieldValue { Field = "Amount", Value = tbAmount.Text });
                // The next payment date is sent as yyyy-MM-dd, the same form that ParseGatewayDate
                // reads in the constructor.
                fvList.Add(new FieldValue { Field = "Next", Value = dtpNextPayment.SelectedDate.Value.ToString("yyyy-MM-dd") });
                int numberOfPayments;
                if (cbLimitPayments.IsChecked.Value)
                {
                    try
                    {
                        // int.Parse throws on empty, non-numeric or out-of-range text. For
                        // example, "abc" or "" shows the message, moves focus back to the field
                        // and leaves the dialog open without saving.
                        numberOfPayments = int.Parse(tbNumberOfPayments.Text);
                    }
                    catch (Exception)
                    {
                        tbNumberOfPayments.Focus();
                        // ReSharper disable once LocalizableElement
                        MessageBus.Send(new ShowException { Exception = new Exception("'Limit Number of Payments Left' must be numeric") });
                        return;
                    }
                }
                else
                {
                    // Without a limit, -1 is sent, matching the meaning the constructor gives to
                    // NumLeft.
                    numberOfPayments = -1;
                }
                fvList.Add(new FieldValue { Field = "NumLeft", Value = Convert.ToString(numberOfPayments) });
                // IsChecked is a nullable bool here, so its text is "True" or "False", or empty if
                // it is null.
                fvList.Add(new FieldValue { Field = "SendReceipt", Value = cbSendEmail.IsChecked.ToString() });
                fvList.Add(new FieldValue { Field = "Description", Value = tbDescription.Text });
                fvList.Add(new FieldValue { Field = "Source", Value = "Recurring" });
                // All fields go to the gateway in one call for the current customer. Any exception
                // it throws, or any earlier failure, falls through to the catch below.
                _easyIntegrator.Customer.quickUpdate(fvList, _easyIntegrator.Customer.CustomerRef);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBus.Send(new ShowException { Exception = ex });
                // On failure, the error is shown and the dialog result is false, and the Close
                // below still runs.
                DialogResult = false;
            }
            // The dialog closes on success and when the gateway refuses the update; a field that
            // failed validation returned above with the dialog still open.
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel saves nothing, and the closing handler below still runs.
            DialogResult = false;
            Close();
        }

        private void cbEnableRecurrence_Checked(object sender, RoutedEventArgs e)
        {
            // The group box's enabled state is changed through a ControlHelpers delegate queued on
            // the dispatcher rather than set in the event itself. The unchecked handler below
            // queues the same call with false.
            var setEnabled = new ControlHelpers.UpdateEnabled(ControlHelpers.UpdateControlEnabled);
            Dispatcher.BeginInvoke(setEnabled, gbRecurrence, true);
        }

        private void cbEnableRecurrence_Unchecked(object sender, RoutedEventArgs e)
        {
            var setEnabled = new ControlHelpers.UpdateEnabled(ControlHelpers.UpdateControlEnabled);
            Dispatcher.BeginInvoke(setEnabled, gbRecurrence, false);
        }

        private void cbLimitPayments_Checked(object sender, RoutedEventArgs e)
        {
            var setEnabled = new ControlHelpers.UpdateEnabled(ControlHelpers.UpdateControlEnabled);
            // Enabling the count field follows the limit checkbox. The handler below disables it
            // the same way.
            Dispatcher.BeginInvoke(setEnabled, tbNumberOfPayments, true);
        }

        private void CbLimitPayments_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var setEnabled = new ControlHelpers.UpdateEnabled(ControlHelpers.UpdateControlEnabled);
            Dispatcher.BeginInvoke(setEnabled, tbNumberOfPayments, false);
        }

        private void RecurringPayments_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The current payment ID, card type and masked account are used as the starting values
            // of the ref arguments to getDefaultPayment, and whatever it leaves in them is stored
            // back on the integrator.
            string paymentId = _easyIntegrator.Customer.PaymentID;
            string card_type =  _easyIntegrator.ResultsFields.AccountCardType;
            string payment_info =  _easyIntegrator.ResultsFields.MaskedAccount;
            _easyIntegrator.Customer.getDefaultPayment(ref paymentId, ref card_type, ref payment_info);
            _easyIntegrator.Customer.PaymentID = paymentId;
            _easyIntegrator.ResultsFields.AccountCardType = card_type;
            _easyIntegrator.ResultsFields.MaskedAccount = payment_info;
            // Replaces the masked account just stored with the value of safeMaskedAccount.
            _easyIntegrator.ResultsFields.MaskedAccount = _easyIntegrator.ResultsFields.safeMaskedAccount;
            //Set the Scheduled Payments flag so that when saving 'Save and Cont' they wont empty
            _easyIntegrator.Customer.customerFields.ScheduledPayments = _easyIntegrator.Customer.CustomerObject.Enabled;
        }

        private void RecurringPayments_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left button press anywhere on the window starts dragging it.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        public void Dispose()
        {
            // Unregistering first stops the Shutdown handler from running on this window. The
            // dispatcher is then shut down.
            MessageBus.UnRegister(this);
            Dispatcher.InvokeShutdown();
        }
    }
}
