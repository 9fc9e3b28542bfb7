/*
 * The library's application settings: the name of the shell's main region, where every module
 * registers its view.
 */
using System.Configuration;

namespace Infrastructure.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("MainRegion")]
        public string MainRegion
        {
            get { return (string)this["MainRegion"]; }
        }
    }
}
