// Stand-in for Mono.Android's Android.OS.Bundle: named values handed between apps in an intent.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>
    /// Declares no members here, unlike Mono.Android's IParcelable, which requires DescribeContents
    /// and WriteToParcel.
    /// </summary>
    public interface IParcelable
    {
    }

    public class Bundle : IParcelable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public void PutBundle(string key, Bundle value) => values[key] = value;

        public void PutStringArray(string key, string[] value) => values[key] = value;

        public void PutParcelableArray(string key, IParcelable[] value) => values[key] = value;

        public string GetString(string key) => values.GetValueOrDefault(key) as string;

        public Bundle GetBundle(string key) => values.GetValueOrDefault(key) as Bundle;

        public string[] GetStringArray(string key) => values.GetValueOrDefault(key) as string[];

        public IParcelable[] GetParcelableArray(string key) => values.GetValueOrDefault(key) as IParcelable[];
    }
}
