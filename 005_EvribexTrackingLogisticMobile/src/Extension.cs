/*
 * Sequence helpers: splitting a sequence into fixed-size lists, and an Any check that tolerates a
 * null sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class Extension
    {
        public static IEnumerable<List<TSource>> Batches<TSource>(this IEnumerable<TSource> source, int size)
        {
            // Because Batches is an iterator, these argument checks run only when enumeration
            // begins, not when the method is called.
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var batch = new List<TSource>();
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    // A fresh list after each yield keeps the batches already returned unchanged;
                    // e.g. five items with size 2 give [a,b], [c,d], then [e] below.
                    batch = new List<TSource>();
                }
            }

            if (batch.Count != 0)
            {
                yield return batch;
            }
        }

        public static bool AnySafe<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate = null)
        {
            if (source == null)
            {
                // A null sequence counts as empty instead of throwing.
                return false;
            }

            return predicate != null ? source.Any(predicate) : source.Any();
        }
    }
}
