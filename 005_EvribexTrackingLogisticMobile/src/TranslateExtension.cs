/*
 * XAML markup extension that looks up Text as a key in the app's resource strings, falling back to
 * the key itself when no string is found and to an empty string when Text is null.
 */
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "Evribex.Tracking.Logistic.Mobile.Properties.Resources";

        /// <summary>
        /// Created on first use and shared by every instance.
        /// </summary>
        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(Properties.Resources).GetTypeInfo().Assembly));

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            string ret;

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                case Device.Android:
                    // On iOS and Android the lookup uses the culture set on Properties.Resources;
                    // elsewhere, passing null makes ResourceManager use the current UI culture.
                    ret = resmgr.Value.GetString(Text, Properties.Resources.Culture);
                    break;
                default:
                    ret = resmgr.Value.GetString(Text, null);
                    break;
            }

            return ret ?? Text;
        }
    }
}
