/*
 * Holds key/value settings for serialization. AppSettings wraps a list of Setting items marked for
 * data-contract serialization, and each Setting's key and value are marked as XML attributes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Evribex.Tracking.Logistic.Mobile.Application
{
    [DataContract(Name = "AppSettings", Namespace = "")]
    public class AppSettings
    {
        public AppSettings(IEnumerable<Setting> settings)
        {
            Settings.AddRange(settings);
        }

        public AppSettings()
        {
        }

        [DataMember(Name = "Settings")]
        public List<Setting> Settings { get; set; } = new List<Setting>();
    }

    [DataContract(Name = "Setting", Namespace = "")]
    public class Setting
    {
        [XmlAttribute(AttributeName = "Key", Namespace = "")]
        public string Key { get; set; }

        [XmlAttribute(AttributeName = "Value", Namespace = "")]
        public string Value { get; set; }

        public Setting()
        {
        }

        public Setting(string key, string value)
            : this()
        {
            // Trimming keeps padded keys from becoming separate entries. A null key throws here,
            // while a null value is stored as given.
            Key = key.Trim();
            Value = value;
        }
    }
}
