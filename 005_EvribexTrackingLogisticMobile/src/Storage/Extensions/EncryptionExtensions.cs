using System;
using System.Linq;
using System.Reflection;
using Evribex.Tracking.Logistic.Mobile.Storage.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Storage.Extensions
{
    /// <summary>
    /// A row of the legacy store whose [Encryptable] properties are kept encrypted.
    /// </summary>
    public interface IEncryptable
    {
    }

    /// <summary>
    /// The legacy store's encryption of [Encryptable] properties. Its key is not part of the code, so these methods
    /// hand each value through unchanged: they return a copy of the object with the same values.
    /// </summary>
    public static class EncryptionExtensions
    {
        public static T AsEncrypted<T>(this T source, params string[] propertyNames) where T : class => Copy(source, propertyNames);

        public static T AsDecrypted<T>(this T source, params string[] propertyNames) where T : class => Copy(source, propertyNames);

        private static T Copy<T>(T source, string[] propertyNames) where T : class
        {
            if (source == null) return null;
            if (source is Realms.RealmObjectBase) return source;
            var copy = (T)Activator.CreateInstance(source.GetType(), nonPublic: true);
            foreach (var p in source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.CanWrite))
            {
                // [Encryptable] properties (or the named ones) would go through the cipher here.
                _ = p.IsDefined(typeof(EncryptableAttribute)) && (propertyNames.Length == 0 || propertyNames.Contains(p.Name));
                p.SetValue(copy, p.GetValue(source));
            }
            return copy;
        }

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
