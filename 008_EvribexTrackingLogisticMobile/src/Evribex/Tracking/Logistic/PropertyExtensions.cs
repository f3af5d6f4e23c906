/*
 * Provides case-insensitive lookups of named string properties, with typed conversions and default
 * values. It also has a copy helper that replaces a list's content with new RProperty objects. The
 * private GetProperty overloads do the lookup; the public methods differ only in how they convert
 * the Value they find and when they fall back to the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic
{
    public static class PropertyExtensions
    {
        public static void ResetContentAndCopy(this IList<RProperty> target, IEnumerable<RProperty> content)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            // Content is read only after the clear, so content must not be the target list itself,
            // or nothing is copied.
            target.Clear();

            // Copy elements
            // Do a actual object construction copy
            var content_copy = content.Select(c => new RProperty { Name = c.Name, Value = c.Value });
            //Calling the extension AddRange without the right namespace (namely not using Evribex.Tracking.Logistic) will produce
            //no error but silently call the obsolete IBidingList.AddRange, which will cause a bad Realm write
            target.AddRange(content_copy);
        }


        static TProperty GetProperty<TProperty>(this IEnumerable<TProperty> properties, string propertyName)
            where TProperty : class, IProperty
        {
            if (properties == null)
                return null;

            // A null list returns null instead of throwing; the name comparison uses the current
            // culture.
            return properties.FirstOrDefault(p => string.Equals(p.Name, propertyName,
                StringComparison.CurrentCultureIgnoreCase));
        }

        static TProperty GetProperty<TProperty>(this IEnumerable<TProperty> properties, string[] propertyNames)
            where TProperty : class, IProperty
        {
            // Names are tried in array order: for {"a","b"}, property b is returned only when no
            // property named a exists.
            foreach (var propertyName in propertyNames)
            {
                var property = properties.GetProperty(propertyName);

                if (property != null)
                    return property;
            }

            return null;
        }

        public static string GetPropertyValue(this IEnumerable<IProperty> properties, string propertyName,
            string defaultValue)
        {
            // The default is used when no property matches or its Value is null; an empty string
            // is returned unchanged.
            return properties.GetProperty(propertyName)?.Value ?? defaultValue;
        }

        public static string GetPropertyValue(this IEnumerable<IProperty> properties, string[] propertyNames,
            string defaultValue)
        {
            return properties.GetProperty(propertyNames)?.Value ?? defaultValue;
        }

        public static bool GetPropertyValue(this IEnumerable<IProperty> properties, string propertyName, bool defaultValue)
        {
            var value = properties.GetProperty(propertyName)?.Value;

            // Null or empty falls back to the default. Any other text must read "true" or "false"
            // in any case, or bool.Parse throws.
            if (!string.IsNullOrEmpty(value))
                return bool.Parse(value);

            return defaultValue;
        }

        public static bool GetPropertyValue(this IEnumerable<IProperty> properties, string[] propertyNames,
            bool defaultValue)
        {
            // The default goes through ToString as "True" or "False". Unlike the single-name
            // overload, an empty value here is passed to bool.Parse rather than replaced by the
            // default.
            return bool.Parse(properties.GetProperty(propertyNames)?.Value ?? defaultValue.ToString());
        }

        public static string GetPropertyValue(this IEnumerable<IProperty> properties, string propertyName)
        {
            return properties.GetProperty(propertyName)?.Value;
        }

        public static int GetPropertyValueAsInt(this IEnumerable<IProperty> properties, string propertyName,
            int defaultValue)
        {
            var value = properties.GetProperty(propertyName)?.Value;

            // Only a missing or null value uses the default; int.Parse reads the text with the
            // current culture.
            if (value == null)
                return defaultValue;

            return int.Parse(value);
        }

        private static DateTimeOffset GetDateTimeOffsetProperty(this IEnumerable<IProperty> properties,
            string propertyName, DateTimeOffset defaultValue)
        {
            var value = properties.GetProperty(propertyName)?.Value;

            if (string.IsNullOrEmpty(value))
                return defaultValue;

            // The stored text must use the round-trip "o" format and is read with the invariant
            // culture.
            return DateTimeOffset.ParseExact(value, "o", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static DateTimeOffset GetDateOffsetProperty(this IEnumerable<IProperty> properties, string propertyName,
            DateTimeOffset defaultValue)
        {
            // Date drops the time of day and yields an unspecified-kind DateTime. The cast back
            // therefore applies the local offset, not the stored one.
            return (DateTimeOffset) properties.GetDateTimeOffsetProperty(propertyName, defaultValue).Date;
        }

        public static decimal GetDecimalProperty(this IEnumerable<IProperty> properties, string propertyName, decimal defaultValue)
        {
            var value = properties.GetProperty(propertyName)?.Value;

            if (!string.IsNullOrEmpty(value))
                return decimal.Parse(value.Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);

            return defaultValue;
        }
    }
}
