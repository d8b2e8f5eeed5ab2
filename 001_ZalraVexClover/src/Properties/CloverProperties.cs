using System.Configuration;

namespace ZalraVex.Clover.Properties
{
    /// <summary>
    /// The driver's user settings: what pairing with the terminal left behind (the token the
    /// terminal issued and the PIN it showed), kept per Windows user across restarts.
    /// </summary>
    public sealed class CloverProperties : ApplicationSettingsBase
    {
        public static CloverProperties Default { get; } = (CloverProperties)Synchronized(new CloverProperties());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PairingAuthToken
        {
            get => (string)this[nameof(PairingAuthToken)];
            set => this[nameof(PairingAuthToken)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PairingSecurityPin
        {
            get => (string)this[nameof(PairingSecurityPin)];
            set => this[nameof(PairingSecurityPin)] = value;
        }
    }
}
