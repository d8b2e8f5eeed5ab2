namespace eiserver.Properties
{
    /// <summary>
    /// The library's settings: the URL of the configuration web service (BRITETECConfigServer),
    /// overridable in the host's app.config (applicationSettings, eiserver.Properties.Settings).
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://config.example/v1/BRITETECConfigServer")]
        public string eiserverLib_mivonoconfig_BRITETECConfigServer
        {
            get { return ((string)(this["eiserverLib_mivonoconfig_BRITETECConfigServer"])); }
        }
    }
}
