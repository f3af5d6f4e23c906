// Stand-in for Mono.Android's Android.Provider.Settings: the device's secure settings, which the host sets.
using System.Collections.Generic;

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionDateSettings = "android.settings.DATE_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

            public static string GetString(Android.Content.PM.ContentResolver resolver, string name) => Values.GetValueOrDefault(name);
        }
    }
}
