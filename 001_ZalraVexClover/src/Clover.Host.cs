namespace ZalraVex.Clover
{
    using com.clover.remotepay.sdk;
    using com.clover.remotepay.transport;
    using Messaging;
    using Messaging.Messages;
    using System;

    /// <summary>
    /// The driver's side the EI server's screens call through IClover beyond Clover.cs, and the
    /// report of a payment the cashier turned down at the payment confirmation.
    /// </summary>
    public partial class Clover
    {
        /// <summary>
        /// Resets the terminal. With showResult the state it reports after the reset is shown as
        /// an alert (the settings panel's Reset action); without, device errors the reset raises
        /// are kept quiet as when the application closes.
        /// </summary>
        public bool ResetDevice(bool showResult)
        {
            return showResult ? ResetDevice() : ResetDeviceWhileClosing();
        }

        /// <summary>
        /// Cancels the payment on the terminal (an ESC key press) so that the cashier can key the
        /// card on the EI server's screen instead.
        /// </summary>
        public void CancelTransactionToAllowManualEntry()
        {
            CancelCurrentTransaction();
        }

        /// <summary>
        /// Reports a payment the cashier rejected at the payment confirmation (ConfirmPayment calls
        /// this after each RejectPayment, one call per challenge). The terminal's own answer to a
        /// rejection is dropped (SendCloverPaymentResponse), so this sends the host the declined
        /// result, with the card and the reason the terminal gave, which the EI server then reports
        /// to TSL as the transaction's result; it also ends the Do* method waiting for the payment.
        /// Only the first call for a payment answers the host.
        /// </summary>
        /// <returns>false when the host was answered here; true when it had been already.</returns>
        public bool ReportResultsToTsl(ConfirmPaymentRequest request, Challenge challenge)
        {
            MessageBus.Send(new LogMessage { Text = "Reporting rejected payment to TSL - " + challenge?.type + ": " + challenge?.message });

            lock (_cloverTransactionLock)
            {
                if (!IsTransactionInProgress) return true;
            }

            var card = request.Payment?.cardTransaction;
            MessageBus.Send(new CloverPaymentResponse
            {
                ResultTxt = "FAILED",
                ResultCode = challenge?.type.ToString(),
                Message = "Payment rejected: " + (challenge?.message ?? string.Empty),
                ApprovedAmount = "0",
                CardType = card?.cardType.ToString(),
                First6DigitsAccountNumber = card?.first6,
                Last4DigitsAccountNumber = card?.last4,
                Timestamp = DateTime.Now.ToString(),
                EntryMethod = -1,
                IPAddress = IpAddress,
                SerialNumber = SerialNumber
            });

            // The same clean-up as after a response from the terminal.
            _easyIntegrator.AllowSoftwareCancel = true;
            SkipSignature = false;
            _currentExternalId = string.Empty;
            lock (_cloverTransactionLock)
            {
                IsTransactionInProgress = false;
            }
            return false;
        }
    }
}
