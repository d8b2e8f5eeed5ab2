/*
 * Turns messages from the message bus into modal dialogs, and provides static helpers for error
 * dialogs, yes/no questions and card expiration checks. The constructor registers six handlers
 * against this instance, so none of these messages shows a dialog until an instance exists. Each
 * dialog is resolved from the container inside its own thread-scoped scope and shown on a
 * single-threaded apartment thread, which Windows dialogs require. The three question handlers
 * share showMyQuestion, which blocks the calling thread until the user answers.
 */
using Messaging.Messages;
using Messaging;
using System.Text.RegularExpressions;
using IOC;
using SimpleInjector.Lifestyles;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using System.Windows.Forms;
using System;
using System.Threading;
using RentaLia.Interfaces.Utilities;

namespace eiserver
{
    public sealed class BRITETECUtils
    {
        public BRITETECUtils()
        {
            // Exception messages and plain text messages both end in showException, which logs the
            // text before showing it.
            MessageBus.Receive(
                this,
                (ShowException message) =>
                    showException(message.Exception));

            MessageBus.Receive(
                this,
                (ShowExceptionMessage message) =>
                    showException(message.Message));

            MessageBus.Receive(
                this,
                (ShowAlertMessage message) =>
                {
                    ThreadGuard.RunSta(() =>
                    {
                        // The scope lets scoped registrations resolve on this thread and disposes
                        // them once the dialog has closed.
                        using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
                        {
                            var dialog = Kernel.Container.GetInstance<IBritetecDialog>();
                            var alertMessageViewModel = dialog.SetViewModel<IAlertMessageViewModel>();
                            alertMessageViewModel.Message = message.Message;
                            // Unlike the error path, the alert carries a second line and its
                            // color, and gets no appended period and no log entry.
                            alertMessageViewModel.Message2 = message.Message2;
                            alertMessageViewModel.Message2Color = message.Message2Color;
                            dialog.ShowDialog();
                        }
                    });
                });


            MessageBus.Receive(
               this,
               (ShowMyQuestion message) =>
               {
                   DialogResult result = showMyQuestion(message.Message, message.Title, message.Icon, message.NoAsDefaultButton);

                   // The callback runs only on Yes; a No answer does nothing further.
                   if (result == DialogResult.Yes && message.Callback != null)
                       message.Callback();
               });
            MessageBus.Receive(
                this,
                (ShowMyQuestionQuickTransaction message) =>
                {
                    var result = showMyQuestion(message.Message, message.Title, message.Icon, message.NoAsDefaultButton);
                    if (result == DialogResult.Yes && message.Callback != null)
                        message.Callback();
                });

            MessageBus.Receive(
                this,
                (ShowPaymentConfirmation message) =>
                {
                    var result = showMyQuestion(message.Message, message.Title, message.Icon, message.NoAsDefaultButton);
                    // Here the callback receives the answer either way, Yes or No.
                    message.Callback?.Invoke(result);
                });
        }

        /// <summary>
        /// Blocks the caller until the dialog closes and maps a true dialog result to Yes and false
        /// to No.
        /// </summary>
        public static DialogResult showMyQuestion(string message, string title, MessageBoxIcon icon, bool noAsDefaultButton)
        {
            // A message ending in neither a period nor a question mark gets a period, e.g.
            // "Continue" becomes "Continue.".
            if (!message.EndsWith(".") && !message.EndsWith("?"))
                message += ".";
            bool dialogResult = false;

            // The thread is started and joined at once, so dialogResult is read only after the
            // thread has written it and finished.
            Thread t = new Thread(delegate ()
           {          
                using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
                {
                    var dialog = Kernel.Container.GetInstance<IBritetecQuestion>();
                    dialog.SetParams(message, "Question", icon, noAsDefaultButton);
                    dialogResult = dialog.ShowDialog().Value;
                }
            });
            // The apartment state has to be set before Start; it cannot be changed once the thread
            // runs.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            return (dialogResult) ? DialogResult.Yes : DialogResult.No;
        }

        internal static void showException(System.Windows.Forms.IWin32Window owner, string message)
        {
            // Only a period is checked here, so a message ending in "?" still gets a period
            // appended.
            if (!message.EndsWith("."))
                message += ".";
            IEasyIntegrator easyIntegrator = Kernel.Container.GetInstance<IEasyIntegrator>();
            // The text is logged before the dialog is shown, so it is recorded even if showing the
            // dialog fails.
            easyIntegrator.Log.log("Error Dialog: " + message, 2, Verbosity.Always, true);

            ThreadGuard.RunSta(() =>
            {
                using (ThreadScopedLifestyle.BeginScope(Kernel.Container))
                {
                    var dialog = Kernel.Container.GetInstance<IBritetecDialog>();
                    var alertMessageViewModel = dialog.SetViewModel<IAlertMessageViewModel>();
                    alertMessageViewModel.Message = message;
                    dialog.ShowDialog();
                }
            });
        }

        internal static void showException(String message)
        {
            showException(null, message);
        }

        internal static void showException(Exception ex)
        {
            showException(ex.Message);
        }

        /// <summary>
        /// Expects four digits as MMYY and throws for a bad format, a month outside 1 to 12, or a
        /// past month. The card counts as valid through its whole expiration month: with today in
        /// June 2025, "0625" passes because 2025*12+6 equals the current value, while "0525" gives
        /// 2025*12+5, which is smaller, so it throws "Expired Card".
        /// </summary>
        internal static void validateExpDate(string expDate)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(expDate) || expDate.Length != 4 || !isNumeric(expDate))
                    throw new Exception(Errors.Invalid_date);
                string mn = expDate.Substring(0, 2);
                int m = parseInt(mn, 0);
                if (m <= 0 || m > 12)
                    throw new Exception(Errors.Invalid_date);
                int curYear = DateTime.Today.Year;
                int curMonth = DateTime.Today.Month;
                mn = expDate.Substring(2, 2);
                int y = parseInt(mn, 0);
                // Two-digit years are always read as 2000 to 2099.
                y = y + 2000;
                if (y * 12 + m < curYear * 12 + curMonth)
                    throw new Exception("Expired Card");
            }
            catch (Exception e)
            {
                // Every failure is logged and then rethrown unchanged for the caller to handle.
                MessageBus.Send(new LogMessage { Text = string.Format("Exception in BritetecUtils.ValidateExpDate - {0}", e.Message) });
                throw;
            }
        }

        internal static bool isNumeric(string s)
        {
            // Requires at least one digit and nothing else, so an empty string fails.
            return new Regex("^\\d+$").Match(s).Success;
        }

        /// <summary>
        /// Returns def for any text int.Parse rejects, including numbers out of int range, e.g.
        /// "abc" gives def.
        /// </summary>
        public static int parseInt(string s, int def)
        {
            try
            {
                return int.Parse(s);
            }
            catch (Exception)
            {
                return def;
            }
        }

    }
}
