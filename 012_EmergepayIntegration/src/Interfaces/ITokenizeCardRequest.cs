namespace EmergepayIntegration.Interfaces
{
    /// <summary>
    /// The ITokenizeCardRequest interface.
    /// </summary>
    public interface ITokenizeCardRequest
    {
        /// <summary>
        /// Gets or sets the Account Data.
        /// </summary>
        object accountData { get; set; }
    }
}
