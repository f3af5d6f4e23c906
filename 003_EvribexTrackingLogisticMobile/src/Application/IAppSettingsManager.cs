/*
 * Declares lookup, add-or-update and save of string settings, with overloads that take a default
 * and whether to store that default when the key is missing.
 */
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile.Application
{
    public interface IAppSettingsManager
    {
        string Value(string key);

        string Value(string key, object defaultValue);

        string Value(string key, object defaultValue, bool addDefaultIfValNotFound);

        bool AddOrUpdateSetting(string key, string newValue);

        void SaveSettings();

        IEnumerable<string> AppSettingKeys { get; }
    }
}
