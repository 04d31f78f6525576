using System.Configuration;

namespace NORSAVEX.Properties
{
    /// <summary>
    /// The program's settings, with their default values; the program's .config file can set them.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// How many times a device call is tried before it counts as failed.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("3")]
        public int MaxTries => (int)this[nameof(MaxTries)];

        /// <summary>
        /// The name the logger writes under.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("NORSAVEX")]
        public string ProudctName => (string)this[nameof(ProudctName)];
    }
}
