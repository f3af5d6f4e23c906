using Evribex.Tracking.Logistic.Mobile.Application;

namespace Evribex.Tracking.Logistic.Mobile.Scanner
{
    /// <summary>
    /// The scanners' view of the app settings. A device's configuration is loaded on the first connect after the
    /// app starts; no configuration file is chosen in the settings, so a device uses the one named after its type
    /// and firmware.
    /// </summary>
    public class ScannerInit : IScannerInit
    {
        private readonly IAppSettingsManager settings;

        public ScannerInit(IAppSettingsManager settings) => this.settings = settings;

        public bool RequiresInitialization { get; set; } = true;

        public string ConfigurationFile => null;

        public string Value(string key, string defaultValue) => settings.Value(key, defaultValue);
    }
}
