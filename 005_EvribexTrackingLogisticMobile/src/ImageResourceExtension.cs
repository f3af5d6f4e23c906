/*
 * XAML markup extension that resolves an embedded resource name to an ImageSource through a static
 * cache, so each name is loaded once per process and every later use gets the same ImageSource
 * instance.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// For caching loaded resources
    /// </summary>
    public static class CachedImageSource
    {
        /// <summary>
        /// Keyed by the exact, case-sensitive resource name; entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> _cachedImageSources = new Dictionary<string, ImageSource>();

        public static ImageSource GetCachedImageSource(string resourceName)
        {
            if (_cachedImageSources.ContainsKey(resourceName))
            {
                return _cachedImageSources[resourceName];
            }
            else
            {
                var result = ImageSource.FromResource(resourceName);
                _cachedImageSources[resourceName] = result;
                return result;
            }
        }
    }

    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                // A null name returns null before reaching the cache, whose dictionary lookup
                // would throw on a null key.
                return null;
            }

            return CachedImageSource.GetCachedImageSource(Source);
        }
    }
}
