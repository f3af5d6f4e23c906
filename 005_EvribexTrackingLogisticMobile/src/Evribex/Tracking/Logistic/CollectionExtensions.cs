using System;
using System.Collections.Generic;
using System.Linq;

namespace Evribex.Tracking.Logistic
{
    /// <summary>
    /// Helpers for lists and sequences, including the realm object lists of the models.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// The items in lists of at most <paramref name="size"/> items, in order; the last list holds the rest.
        /// </summary>
        public static IEnumerable<List<T>> Batches<T>(this IEnumerable<T> items, int size) => items.Chunk(size).Select(c => c.ToList());

        /// <summary>
        /// Appends each item, one Add at a time, so that a realm list adds the items to its realm.
        /// </summary>
        public static void AddRange<T>(this IList<T> target, IEnumerable<T> items)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (items == null) return;
            foreach (var item in items.ToList()) target.Add(item);
        }

        /// <summary>
        /// Replaces the content of the list with the items.
        /// </summary>
        public static void ResetContent<T>(this IList<T> target, IEnumerable<T> items)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            var copy = items?.ToList() ?? new List<T>();
            target.Clear();
            target.AddRange(copy);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source.ToList()) action(item);
        }
    }
}
