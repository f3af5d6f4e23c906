/*
 * Extension helpers: a last-match search over an IList and case-insensitive lookup of IProperty
 * items by one name or by the first of several names that matches.
 */
using Evribex.Tracking.Logistic.Mobile.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evribex.Tracking.Logistic
{
    public static class ListExtensions
    {
        /// <summary>
        /// Searches the reversed sequence from Enumerable.Reverse, which leaves the list unchanged;
        /// for [1,2,3] and x &lt; 3 it returns 2, and default(T) when nothing matches.
        /// </summary>
        public static T FindLast<T>(this IList<T> target, Func<T, bool> predicate)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            else if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }
            else
            {
                IEnumerable<T> reversed = target.Reverse();
                return reversed.FirstOrDefault(predicate);
            }
        }

        private static TProperty GetProperty<TProperty>(this IEnumerable<TProperty> properties, string propertyName) where TProperty : class, IProperty
        {
            // A null collection or no match gives null.
            return properties?.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.CurrentCultureIgnoreCase));
        }

        private static TProperty GetProperty<TProperty>(this IEnumerable<TProperty> properties, string[] propertyNames) where TProperty : class, IProperty
        {
            // Earlier names win over later matches.
            foreach (var propertyName in propertyNames)
            {
                var property = properties.GetProperty(propertyName);
                if (property != null)
                {
                    return property;
                }
            }

            return default;
        }
    }
}
