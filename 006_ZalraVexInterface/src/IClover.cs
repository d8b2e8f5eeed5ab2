namespace ZalraVex.Interface
{
    /// <summary>
    /// The Clover terminal driver (ZalraVex.Clover) as the EI server's screens drive it, beside its
    /// IDevice/IEmv side: the on-device signature answer, the settings panel's admin actions, and
    /// the cancel that makes room for keyed entry.
    /// </summary>
    public interface IClover
    {
        /// <summary>Set to leave the signature out of the current result.</summary>
        bool SkipSignature { get; set; }
        /// <summary>True when a CreditForce without an original needs a voice-auth code.</summary>
        bool RequireVoiceAuthOnCreditForce { get; }
        /// <summary>The serial the terminal reported when it got ready.</summary>
        string SerialNumber { get; }

        /// <summary>Accepts the signature of a SignatureCaptured message (its VerifySignatureRequest).</summary>
        void AcceptSignature(object request);
        /// <summary>Rejects the signature of a SignatureCaptured message (its VerifySignatureRequest).</summary>
        void RejectSignature(object request);

        // Admin actions: each connects first when needed, shows its outcome as an alert and
        // returns false when the terminal cannot be reached.
        bool ReadCard();
        bool CheckDeviceStatus();
        bool SetLogLength();
        bool ShowWelcome();
        bool ShowThankYou();
        /// <summary>Resets the terminal; with showResult the state it reports is shown as an alert.</summary>
        bool ResetDevice(bool showResult);

        /// <summary>Cancels what the terminal is doing so the cashier can key the card instead.</summary>
        void CancelTransactionToAllowManualEntry();
    }
}
