/*
 * XAML markup extension that takes the name of a field on ImageConstants, reads that field's
 * string value by reflection, and loads the resulting resource name through CachedImageSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evribex.Tracking.Logistic.Mobile.Images;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceFromImageConstExtension : IMarkupExtension
    {
        private IEnumerable<KeyValuePair<string, string>> GetAllFields(Type type)
        {
            // Lists the fields that are public or static as name/value pairs, reading each value
            // with a null target and casting it to string.
            return type.GetRuntimeFields().Where(x => x.IsPublic || x.IsStatic).Select(field => new KeyValuePair<string, string>(field.Name, (string)field.GetValue(null)));
        }

        private string GetConstantValue(string constantName)
        {
            // Matches the field name exactly; the reflection scan repeats on every call, and only
            // the image itself is cached.
            return GetAllFields(typeof(ImageConstants)).FirstOrDefault(x => x.Key == constantName).Value;
        }

        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source != null)
            {
                return CachedImageSource.GetCachedImageSource(GetConstantValue(Source));
            }
            return null;
        }
    }
}
