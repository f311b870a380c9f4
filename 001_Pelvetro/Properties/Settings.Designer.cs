namespace Pelvetro.Properties
{
    /// <summary>
    /// The user settings of Properties/Settings.settings: the configuration and the screen layout, kept between runs.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string SymConfig
        {
            get => (string)this[nameof(SymConfig)];
            set => this[nameof(SymConfig)] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ScreenConfig
        {
            get => (string)this[nameof(ScreenConfig)];
            set => this[nameof(ScreenConfig)] = value;
        }
    }
}
