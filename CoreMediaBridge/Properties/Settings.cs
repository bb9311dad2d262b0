/*
 * Exposes three read-only, application-scoped colours for warning, success and error states
 * through one synchronized instance. Each is read from configuration, and the named colour is used
 * when the configuration gives none.
 */
using System.Configuration;
using System.Drawing;

namespace CoreMediaBridge.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("DarkOrange")]
        public Color WarningColor => (Color)this["WarningColor"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("Green")]
        public Color SuccessColor => (Color)this["SuccessColor"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("Red")]
        public Color ErrorColor => (Color)this["ErrorColor"];
    }
}
