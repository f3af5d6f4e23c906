namespace Evribex.Tracking.Logistic.GS1
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class ParseHelper
    {

    /// <summary>
    /// Pairs consecutive segments as (key, value). An odd trailing segment is dropped. A null
    /// segment in key position leaves key null, so the next segment becomes the key.
    /// </summary>
    public static IEnumerable<(string key, string value)> Pairs(this IEnumerable<string> path)
    {
        string key = null;
        foreach (string segment in path)
        {
            if (null == key)
            {
                key = segment;                
            }
            else {
                yield return (key, segment);
                key = null;
            }
        }
    }

    /// <summary>
    /// The first segment of each two is the value and the second is the key. An odd trailing
    /// segment is dropped.
    /// </summary>
    public static IEnumerable<(string key, string value)> RPairs(this IEnumerable<string> path)
    {
        string value = null;
        foreach (string segment in path)
        {
            if (null == value)
            {
                value = segment;
            }
            else {
                yield return (segment, value);
                value = null;
            }
        }
    }
        /// <summary>
        /// With safe set, an id that is not one of md's identifiers yields null. A numeric id is
        /// cast even if it is no defined enum member; otherwise md.AI is returned.
        /// </summary>
        public static ApplicationIdentifier? GetIndexId(this AI.IMetaData md, string id, bool safe = true)
        {
            if(safe && !md.IsId(id))
            {
                return null;
            }

            if(int.TryParse(id, out int ai))
            {
                return (ApplicationIdentifier)ai;
            }

            return md.AI;
        }

        /// <summary>
        /// Checks whether a string denoting an Application identifier is the same as the meta data.
        /// </summary>
        /// <param name="md">Meta data source</param>
        /// <param name="id">The identifier (AI)</param>
        /// <returns>True: The identifier parameter is for the same AI as is the definition from the md source</returns>
        public static bool IsId(this AI.IMetaData md, string id) => md.Identifiers.Contains(id);

        public static string? Unescaped(this string? s) => s is null ? null : Uri.UnescapeDataString(s);
    }
}
