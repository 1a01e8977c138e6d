/*
 * Typed access to user-scoped settings through one shared Default instance; each property reads
 * and writes the settings store under its own name, and its attribute gives the value used until
 * one is saved.
 */
namespace acServerManager.Properties
{
    /// <summary>
    /// User settings kept between runs: the window's state and size, and the folder whose
    /// subfolders are server installs (BACKUP SERVERS, CREATE IMAGE and UPDATE SERVERS).
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its members are thread-safe; every caller shares this
        /// one object.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("0")]
        public int WinStatus
        {
            // Unboxes the stored value; the key string must equal the property name.
            get { return (int)this["WinStatus"]; }
            set { this["WinStatus"] = value; }
        }

        /// <summary>
        /// Stored as double, the type WPF uses for window sizes; the defaults make a 1280 by 768
        /// window.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("768")]
        public double WinHeight
        {
            get { return (double)this["WinHeight"]; }
            set { this["WinHeight"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("1280")]
        public double WinWidth
        {
            get { return (double)this["WinWidth"]; }
            set { this["WinWidth"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("servers")]
        public string PresetsDirectory
        {
            get { return (string)this["PresetsDirectory"]; }
            set { this["PresetsDirectory"] = value; }
        }
    }
}
