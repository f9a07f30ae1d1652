using System.Configuration;

namespace JallaTec.Properties
{
    /// <summary>
    /// The program's settings. SmoothTranslate and SmoothScale seed TangibleGrid's default
    /// smoothing (its own defaults, 0 and 0.3); Project_path_last is the last project saved or
    /// opened, kept per user by Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public double SmoothTranslate
        {
            get { return (double)this["SmoothTranslate"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.3")]
        public double SmoothScale
        {
            get { return (double)this["SmoothScale"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Project_path_last
        {
            get { return (string)this["Project_path_last"]; }
            set { this["Project_path_last"] = value; }
        }
    }
}
