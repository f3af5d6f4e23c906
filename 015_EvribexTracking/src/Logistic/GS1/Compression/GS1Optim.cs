/*
 * Keeps a fixed table of one-byte keys, each standing for a list of AIs that can be written under
 * that single key. The static constructor indexes the table by each list's first AI.
 * ExtractOptimizationsFrom repeatedly picks the longest list whose AIs are all present, records
 * it, and removes those AIs from the caller's dictionary. GetApplicationIdentifiersByOptimKey
 * turns a key back into its list for the reader.
 */
using System.Collections.Generic;
using System.Linq;
using static Evribex.Tracking.Logistic.GS1.AI;

namespace Evribex.Tracking.Logistic.GS1.Compression
{
    internal static class Gs1Optim
    {
        /// <summary>
        /// For each first AI, the (key, full AI list) pairs that start with it; the list includes
        /// the first AI. For example, 8017 maps to one pair, 0b10011011 with {8017, 8019}.
        /// </summary>
        public static readonly IReadOnlyDictionary<ushort, (byte Key, ushort[] Addition)[]> optimByFirstAi;

        /// <summary>
        /// Every key here has a nibble above 9 and none has a high nibble of 0xF, so the reader
        /// tells it apart from AI key digits and from the non-GS1 marker.
        /// </summary>
        public static readonly IReadOnlyDictionary<byte, ushort[]> optimByKey =
            new Dictionary<byte, ushort[]>()
            {
                [0b1010] = new ushort[] { 1, 22 },
                [0b1011] = new ushort[] { 1, 10 },
                [0b1100] = new ushort[] { 1, 21 },
                [0b1101] = new ushort[] { 1, 17 },
                [0b1110] = new ushort[] { 1, 7003 },
                [0b1111] = new ushort[] { 1, 30 },

                [0b11010] = new ushort[] { 1, 10, 21, 17 },
                [0b11011] = new ushort[] { 1, 15 },
                [0b11100] = new ushort[] { 1, 11 },
                [0b11101] = new ushort[] { 1, 16 },
                [0b11110] = new ushort[] { 1, 91 },
                [0b11111] = new ushort[] { 1, 10, 15 },

                    [0b101010] = new ushort[] { 1, 3100 },
                    [0b101011] = new ushort[] { 1, 3101 },
                    [0b101100] = new ushort[] { 1, 3102 },
                    [0b101101] = new ushort[] { 1, 3103 },
                    [0b101110] = new ushort[] { 1, 3104 },
                    [0b101111] = new ushort[] { 1, 3105 },

                    [0b111010] = new ushort[] { 1, 3200 },
                    [0b111011] = new ushort[] { 1, 3201 },
                    [0b111100] = new ushort[] { 1, 3202 },
                    [0b111101] = new ushort[] { 1, 3203 },
                    [0b111110] = new ushort[] { 1, 3204 },
                    [0b111111] = new ushort[] { 1, 3205 },

                [0b10011010] = new ushort[] { 8010, 8011 },
                [0b10011011] = new ushort[] { 8017, 8019 },
                [0b10011100] = new ushort[] { 8018, 8019 },
                [0b10011101] = new ushort[] { 414, 254 },

                [0b10100000] = new ushort[] { 1, 3920 },
                [0b10100001] = new ushort[] { 1, 3921 },
                [0b10100010] = new ushort[] { 1, 3922 },
                [0b10100011] = new ushort[] { 1, 3923 },
                [0b10100100] = new ushort[] { 1, 3924 },
                [0b10100101] = new ushort[] { 1, 3925 },
                [0b10100110] = new ushort[] { 1, 3926 },
                [0b10100111] = new ushort[] { 1, 3927 },
                [0b10101000] = new ushort[] { 1, 3928 },
                [0b10101001] = new ushort[] { 1, 3929 },

                [0b11000000] = new ushort[] { 255, 3900 },
                [0b11000001] = new ushort[] { 255, 3901 },
                [0b11000010] = new ushort[] { 255, 3902 },
                [0b11000011] = new ushort[] { 255, 3903 },
                [0b11000100] = new ushort[] { 255, 3904 },
                [0b11000101] = new ushort[] { 255, 3905 },
                [0b11000110] = new ushort[] { 255, 3906 },
                [0b11000111] = new ushort[] { 255, 3907 },
                [0b11001000] = new ushort[] { 255, 3908 },
                [0b11001001] = new ushort[] { 255, 3909 },
                [0b11001010] = new ushort[] { 255, 3940 },
                [0b11001011] = new ushort[] { 255, 3941 },
                [0b11001100] = new ushort[] { 255, 3942 },
                [0b11001101] = new ushort[] { 255, 3943 },
            };

        public static IList<OptimizedGroup> ExtractOptimizationsFrom(IDictionary<ApplicationIdentifier, IValue> values)
        {
            var result = new List<OptimizedGroup>();
            while (true)
            {
                // Of all lists whose AIs are all present, the longest wins; ties keep enumeration
                // order. Example: with AIs 1, 10, 17 and 21 present, {1, 10, 21, 17} (key 0b11010)
                // beats {1, 10}.
                var optim = values.Values
                    .Select(v => (v, optimByFirstAi.TryGetValue((ushort)v.AI, out var bundle) ? bundle : null))
                    .Where(b => b.Item2 != null)
                    .SelectMany(b => b.Item2, (b, g) => (b, g))
                    .Where(b => b.g.Addition.All(ai => values.ContainsKey((ApplicationIdentifier)ai)))
                    .OrderByDescending(b => b.g.Addition.Length)
                    .Select(b => b.g)
                    .FirstOrDefault();

                // When nothing fits, FirstOrDefault yields the default tuple, whose null Addition
                // ends the loop.
                if (optim.Addition == null || !optim.Addition.Any()) break;

                result.Add(new OptimizedGroup(
                    optim.Key,
                    optim.Addition.Select(ai => values[(ApplicationIdentifier)ai]).ToArray()));

                // Removing the grouped AIs lets the loop finish and keeps any AI from being used
                // twice.
                foreach (var ai in optim.Addition)
                {
                    values.Remove((ApplicationIdentifier)ai);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for an unknown key, which the reader uses to try the non-GS1 marker; each
        /// call builds a new array.
        /// </summary>
        public static ApplicationIdentifier[] GetApplicationIdentifiersByOptimKey(byte optimKey)
        {
            if (optimByKey.TryGetValue(optimKey, out var bundle))
                return bundle.Select(ai => (ApplicationIdentifier)ai).ToArray();

            return null;
        }

        public record OptimizedGroup(byte Key, IValue[] Values);

        /// <summary>
        /// Static field initialisers run before this body, so optimByKey is already filled when it
        /// is grouped by first AI.
        /// </summary>
        static Gs1Optim()
        {
            optimByFirstAi = optimByKey.SelectMany(
                    kv => new[] { (kv.Value[0], kv) })
                .GroupBy(k => k.Item1, k => (k.kv.Key, k.kv.Value))
                .Select(gbundle => (key: gbundle.Key, bundle: gbundle.ToArray()))
                .ToDictionary(x => x.key, x => x.bundle);

        }
    }
}
