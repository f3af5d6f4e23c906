using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// Reads the device settings that the server sends as name/value pairs.
    /// </summary>
    public static class DeviceSettingExtensions
    {
        /// <summary>
        /// A view of the settings by name that reads the list on each call, so a setting that a later
        /// synchronization changes is seen without building the view again.
        /// </summary>
        public static IReadOnlyDictionary<string, string> AsLiveDictionary(this IList<RDeviceSetting> settings) => new LiveSettings(settings);

        /// <summary>
        /// The setting converted to the type of the default; a missing or unreadable value gives the default.
        /// </summary>
        public static T FindValue<T>(this IReadOnlyDictionary<string, string> settings, string name, T defaultValue)
        {
            if (settings == null || !settings.TryGetValue(name, out var value) || value == null)
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        private sealed class LiveSettings : IReadOnlyDictionary<string, string>
        {
            private readonly IList<RDeviceSetting> settings;

            public LiveSettings(IList<RDeviceSetting> settings) => this.settings = settings;

            private IEnumerable<KeyValuePair<string, string>> Pairs => settings.Select(s => new KeyValuePair<string, string>(s.Name, s.Value));

            public string this[string key] => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key);
            public IEnumerable<string> Keys => settings.Select(s => s.Name);
            public IEnumerable<string> Values => settings.Select(s => s.Value);
            public int Count => settings.Count;
            public bool ContainsKey(string key) => settings.Any(s => s.Name == key);

            public bool TryGetValue(string key, out string value)
            {
                var setting = settings.FirstOrDefault(s => s.Name == key);
                value = setting?.Value;
                return setting != null;
            }

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => Pairs.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
