/*
 * Picks the most compact character set that a string fits and supplies converters between
 * characters and fixed-width bit values for each set. DetermineEncoding tests the candidate sets
 * from narrowest to widest. GetConverter maps the chosen type to a shared converter instance.
 * All-numeric strings have no converter and are returned as the parsed ulong instead.
 */
namespace Evribex.Tracking.Logistic.GS1.Compression
{
    using System;
    using System.Text.RegularExpressions;

    internal static class GS1Alphabet
    {
        public enum Type : byte
        {
            AllNum = 0,
            HexUpper = 2,
            HexLower = 1,
            Safe64 = 3,
            XChar = 4
        }

        public static IConverter GetConverter(Type alphabet)
        {
            // AllNum and any undefined value reach the default branch and throw ArgumentException.
            switch(alphabet)
            {
                case Type.HexUpper:
                    return GS1Alphabet.HexUpperConverter;
                case Type.HexLower:
                    return GS1Alphabet.HexLowerConverter;
                case Type.Safe64:
                    return GS1Alphabet.Safe64Converter;
                case Type.XChar:
                    return GS1Alphabet.XCharConverter;
                default:
                    throw new ArgumentException();
            }
        }

        private static readonly Regex RegexAllNum = new Regex("^[0-9]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex RegexHexLower = new Regex("^[0-9a-f]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex RegexHexUpper = new Regex("^[0-9A-F]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex RegexSafe64 = new Regex("^[A-Za-z0-9_-]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static IConverter Safe64Converter { get; } = new GS1B64Alphabet();

        public static IConverter HexLowerConverter { get; } = new HexLowerAlphabet();

        public static IConverter HexUpperConverter { get; } = new HexUpperAlphabet();

        public static IConverter XCharConverter { get; } = new Ascii7Alphabet();

        public static Type DetermineEncoding(string stringValue, out ulong value)
        {
            value = 0;
            // Order matters here. Digit strings that fit a ulong return AllNum with their value.
            // Longer digit strings overflow and fall through to HexUpper, whose pattern also
            // matches digits. A string that mixes upper- and lower-case hex letters matches
            // neither hex pattern and becomes Safe64. An empty string matches no pattern and
            // becomes XChar.
            if (ulong.TryParse(stringValue, out value))
                return Type.AllNum;
            else if (GS1Alphabet.RegexHexUpper.IsMatch(stringValue))
                return Type.HexUpper;
            else if (GS1Alphabet.RegexHexLower.IsMatch(stringValue))
                return Type.HexLower;
            else if (GS1Alphabet.RegexSafe64.IsMatch(stringValue))
                return Type.Safe64;
            else
                return Type.XChar;
        }

        private class GS1B64Alphabet : IConverter
        {
            /// <summary>
            /// There are 64 characters, so each index fits in six bits: 'A' is 0, 'a' is 26, '0' is
            /// 52, '-' is 62 and '_' is 63.
            /// </summary>
            public const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

            public byte BinarySize => 6;

            /// <summary>
            /// Values of 64 and above are past the end of Chars and throw IndexOutOfRangeException.
            /// </summary>
            public char GetChar(byte b) => GS1B64Alphabet.Chars[b];

            private static readonly byte PosOfa = (byte)Chars.IndexOf('a');

            private static readonly byte PosOf0 = (byte)Chars.IndexOf('0');

            private static readonly byte PosOfDash = (byte)Chars.IndexOf('-');
            private static readonly byte PosOf_ = (byte)Chars.IndexOf('_');

            private const byte PosOfA = 0;

            public byte GetBits(char c)
            {
                // Each range is offset by the index of its first character, so 'c' gives 2 + 26 =
                // 28. Any character outside the four cases maps to 63, the index of '_'.
                return c switch
                {
                    >= 'A' and <= 'Z' => (byte)(c - 'A'),
                    >= 'a' and <= 'z' => (byte)(c - 'a' + PosOfa),
                    >= '0' and <= '9' => (byte)(c - '0' + PosOf0),
                    '-' => PosOfDash,
                    _ => PosOf_,
                };
            }
        }


        private class HexLowerAlphabet : IConverter
        {
            public static readonly string Chars = "0123456789abcdef";

            public byte BinarySize => 4;

            /// <summary>
            /// Letters are offset from 'a', so 'f' gives 5 + 10 = 15. The upper-case converter does
            /// the same starting from 'A'.
            /// </summary>
            public byte GetBits(char c) => (byte)(c >= '0' && c <= '9' ? c - '0' : c - 'a' + 10);

            public char GetChar(byte b) => HexLowerAlphabet.Chars[b];
        }

        private class HexUpperAlphabet : IConverter
        {
            public static readonly string Chars = "0123456789ABCDEF";

            public byte BinarySize => 4;

            public byte GetBits(char c) => (byte)(c >= '0' && c <= '9' ? c - '0' : c - 'A' + 10);

            public char GetChar(byte b) => HexUpperAlphabet.Chars[b];
        }

        private class Ascii7Alphabet : IConverter
        {
            /// <summary>
            /// Seven bits cover character codes 0 to 127. GetBits and GetChar are plain casts.
            /// </summary>
            public byte BinarySize => 7;

            public byte GetBits(char c) => (byte)c;

            public char GetChar(byte b) => (char)b;
        }

        public interface IConverter
        {
            /// <summary>
            /// The number of bits used per character. GetBits and GetChar convert between a
            /// character and its value in that width.
            /// </summary>
            byte BinarySize { get; }

            byte GetBits(char c);

            char GetChar(byte b);
        }
    }
}
