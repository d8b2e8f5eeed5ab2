namespace ZalraVex.Interface
{
    /// <summary>A device that reads the card itself (chip, swipe or tap) and runs the transaction.</summary>
    public interface IEmv
    {
        /// <summary>True when the cashier may key the card on the EI server's screen.</summary>
        bool AllowManualEntry { get; }
        /// <summary>True when the transaction screen opens in manual entry.</summary>
        bool DefaultToManual { get; }
        /// <summary>True when the transaction only saves the card (token only).</summary>
        bool DefaultToToken { get; }
        /// <summary>True when a token is asked for with the transaction.</summary>
        bool GetToken { get; }
        /// <summary>Set to skip the signature of the current transaction.</summary>
        bool SkipSignature { get; set; }

        /// <summary>True while the device is still processing, so the transaction cannot be cancelled yet.</summary>
        bool WaitingForResult();
        /// <summary>Reads a card and returns what was read, for the setup's swipe test.</summary>
        string TestGetSwipe();
        /// <summary>As TestGetSwipe, for a gift card.</summary>
        string TestGiftGetSwipe();
    }
}
