/*
 * Keeps string settings in a dictionary loaded once from AppSettings.json in the config folder and
 * written back whole by SaveSettings. Every read and write locks the dictionary, so threads see a
 * consistent map. AddOrUpdateSetting changes memory only and needs a later SaveSettings to
 * persist. Value with addDefaultIfValNotFound stores and saves the default at once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Newtonsoft.Json;

namespace Evribex.Tracking.Logistic.Mobile.Application
{
    /// <summary>
    /// The app's settings as text values by key, kept in AppSettings.json in the config folder;
    /// changes are written when SaveSettings is called.
    /// </summary>
    public class AppSettingsManager : IAppSettingsManager
    {
        private readonly string path;
        private readonly Dictionary<string, string> settings;

        public AppSettingsManager(IStorageService storageService)
        {
            path = Path.Combine(storageService.GetConfigFolderPath(), "AppSettings.json");
            // A missing file starts an empty map, and so does a file whose JSON deserializes to
            // null.
            settings = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public IEnumerable<string> AppSettingKeys
        {
            // Returns a copy, so callers can enumerate the keys while other threads change the
            // settings.
            get { lock (settings) return settings.Keys.ToList(); }
        }

        public string Value(string key) => Value(key, null);

        public string Value(string key, object defaultValue) => Value(key, defaultValue, false);

        public string Value(string key, object defaultValue, bool addDefaultIfValNotFound)
        {
            lock (settings)
            {
                if (settings.TryGetValue(key, out var value))
                {
                    return value;
                }

                // A non-string default is stored and returned as its ToString text, so 5 becomes
                // "5"; a null default returns null.
                var text = defaultValue?.ToString();
                if (addDefaultIfValNotFound)
                {
                    // SaveSettings takes the same lock again, which Monitor allows on the thread
                    // that already holds it.
                    settings[key] = text;
                    SaveSettings();
                }

                return text;
            }
        }

        /// <summary>
        /// True when the value changed.
        /// </summary>
        public bool AddOrUpdateSetting(string key, string newValue)
        {
            lock (settings)
            {
                // For example, setting key "a" to "1" when it already holds "1" returns false but
                // still writes the value.
                var changed = !settings.TryGetValue(key, out var old) || old != newValue;
                settings[key] = newValue;
                return changed;
            }
        }

        public void SaveSettings()
        {
            lock (settings)
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
        }
    }
}
