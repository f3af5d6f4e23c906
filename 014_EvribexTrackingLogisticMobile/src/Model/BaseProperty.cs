/*
 * Gives named properties a shared shape, an indexed Name with a Value, and merges a property into
 * a list by name. A null list or an empty name leaves everything unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Storage.Extensions;
using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    public abstract class BaseProperty : IProperty {
        [MaxLength(255)]
        [Indexed]
        public string Name { get; set; }

        [MaxLength(500)]
        public string Value { get; set; }
    }

    [Obsolete("Use Realm", true)]
    public static class BasePropertyExtensions {
        public static void AddOrUpdate<TBaseProperty>(this IList<TBaseProperty> properties, TBaseProperty newProperty) where TBaseProperty : IProperty {
            if (properties == null || string.IsNullOrEmpty(newProperty.Name))
            {
                return;
            }

            // Names match case-insensitively and the first match is updated in place. Example: the
            // list holds "Color" with "red"; adding "COLOR" with "blue" sets that item's Value to
            // "blue", keeps its Name, and the count stays 1.
            var currentProperty = properties.FirstOrDefault(p => p.Name.Equals(newProperty.Name, StringComparison.OrdinalIgnoreCase));
            if (currentProperty != null)
            {
                currentProperty.Value = newProperty.Value;
            }
            else
            {
                properties.Add(newProperty);
            }
        }
    }
}
