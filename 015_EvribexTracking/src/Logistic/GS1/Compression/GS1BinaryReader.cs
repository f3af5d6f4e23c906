/*
 * Decodes a base64 bit stream into a lazy sequence of application identifier values, numbered in
 * stream order from 0. Each entry starts with two 4-bit nibbles. If both nibbles are decimal
 * digits, they are the first two digits of the AI key, and GetKeySizeFromH1H2 says how many more
 * digit nibbles follow. Otherwise the byte they form is a Gs1Optim group key, whose AIs are read
 * in a row without key bits, or, with a high nibble of 0xF, a non-GS1 entry. ReadCompressedValue
 * reads each value using metadata found by the numeric key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using static Evribex.Tracking.Logistic.GS1.AI;
using static Evribex.Tracking.Logistic.GS1.Compression.GS1Alphabet;

namespace Evribex.Tracking.Logistic.GS1.Compression
{
    internal static partial class GS1BinaryReader
    {
        private class Decompressed : IValue
        {
            public string ParsedId => GS1.AI.ToIdString(AI);
            public ApplicationIdentifier AI { get; internal init; }
            public int Position { get; internal init; }
            public IMetaData MetaData { get; internal init; } = null;
            public string Value { get; internal init; } = null;
        }

        /// <summary>
        /// Maps every digit id in each definition's DigitIds to that definition; ToDictionary
        /// throws during type initialisation if two definitions share an id.
        /// </summary>
        private static readonly IDictionary<ushort, GS1.AI.MetaData> metaDataByKey =
            GS1.AI.Definitions.Cast<GS1.AI.MetaData>()
                .SelectMany(md => md.DigitIds, (md, k) => (k, md))
                .ToDictionary(p => p.k, p => p.md);

        public static IEnumerable<IValue> ReadCompressedValues(string b64str)
        {
            int pos = 0;
            var reader = BinaryUtils.ReadB64(b64str);

            while (!reader.EndOfStream)
            {
                // Fewer than 6 leftover bits cannot start an entry, so they are read as one value:
                // zero is padding and ends the read, anything else throws FormatException.
                if (reader.BufferLengthInBits < 6)
                {
                    byte padding = reader.ReadByte((int)reader.BufferLengthInBits);
                    if (padding == 0)
                    {
                        break;
                    }
                    throw new FormatException();
                }

                byte h1 = reader.ReadByte(4);
                byte h2 = reader.ReadByte(4);
                // Example: nibbles 0xC and 0x3 give 0b11000011, which Gs1Optim maps to the AIs
                // {255, 3903}.
                byte h1h2 = (byte)((h1 << 4) | h2);

                if (h1 <= 9 && h2 <= 9)
                {
                    // Example: nibbles 3 and 1 give a key size of 4, so aiKey goes 31, then 310,
                    // then 3102 after reading nibbles 0 and 2.
                    int keyLength = GetKeySizeFromH1H2(h1, h2);
                    ushort aiKey = (ushort)(h1 * 10 + h2);

                    if (keyLength >= 3) aiKey = (ushort)(aiKey * 10 + reader.ReadByte(4));
                    if (keyLength == 4) aiKey = (ushort)(aiKey * 10 + reader.ReadByte(4));
                    yield return ReadCompressedValue(reader, aiKey, pos++);
                }
                else
                {
                    var optimized =
                        GS1.Compression.Gs1Optim.GetApplicationIdentifiersByOptimKey(h1h2);
                    // A group key is followed by the values of its AIs in the table's order, each
                    // read like a keyed value but with no key nibbles.
                    if (optimized != null)
                    {
                        foreach (var aiKey in optimized)
                        {
                            yield return ReadCompressedValue(reader, (ushort)aiKey, pos++);
                        }
                    }
                    else if (h1 == 0b1111)
                    {
                        yield return ReadNonGS1Value(reader, h1h2, pos++);
                    }
                    else
                    {
                        throw new FormatException();
                    }
                }
            }
        }

        private static IValue ReadCompressedValue(BitStreamReader reader, ushort key, int position)
        {
            var md = metaDataByKey[key];
            // Non-digit AIs carry a 3-bit encoding tag before the value; digit-only AIs are always
            // read as one integer.
            GS1Alphabet.Type type = !md.IsDigit ? (GS1Alphabet.Type)reader.ReadByte(3) : GS1Alphabet.Type.AllNum;

            if (type == GS1Alphabet.Type.AllNum)
            {
                // Fixed-length AIs take MaxLength as their length; others read a length field
                // whose width comes from MaxLength. PadLeft restores leading zeros that the
                // integer drops: "0012" is stored as 12 and padded back to length 4.
                byte length = md.IsFixedLength ? (byte)md.Type.MaxLength : (byte)reader.ReadByte(BinaryUtils.NumberOfLengthBits((byte)md.Type.MaxLength));
                int bitLength = BinaryUtils.NumberOfValueBits(length);
                ulong value = reader.ReadUInt64(bitLength);

                return new Decompressed
                {
                    AI = (ApplicationIdentifier)key,
                    MetaData = md,
                    Value = value.ToString(CultureInfo.InvariantCulture).PadLeft(length, '0'),
                    Position = position
                };
            }
            else
            {
                int length = md.IsFixedLength ? md.Type.MaxLength : reader.ReadByte(BinaryUtils.NumberOfLengthBits((byte)md.Type.MaxLength));
                StringBuilder sb = new StringBuilder();
                var converter = GetConverter(type);
                byte bitratio = converter.BinarySize;
                for (int i = 0; i < length; i++)
                {
                    // Each character is an index into the chosen alphabet, BinarySize bits wide.
                    byte charIndex = reader.ReadByte(bitratio);
                    sb.Append(converter.GetChar(charIndex));
                }
                string value = sb.ToString();

                return new Decompressed()
                {
                    AI = (ApplicationIdentifier)key,
                    MetaData = md,
                    Value = value,
                    Position = position
                };
            }
        }

        /// <summary>
        /// Returns the full digit count of an AI from its first two digits: 2 means no more key
        /// nibbles, 3 means one more, 4 means two more. For example, any 3x other than 30 and 37 is
        /// a four-digit key. Any prefix not listed throws.
        /// </summary>
        private static int GetKeySizeFromH1H2(byte h1, byte h2)
        {
            switch (h1)
            {
                case 0b0011:
                    switch (h2)
                    {
                        case 0: return 2; // 30
                        case 7: return 2; // 37
                        default: return 4;
                    }
                case 0b0100 when h2 == 3: // 43
                    return 4;
                case 0b0100 when h2 <= 2: // 40, 41, 42
                    return 3;

                case 0b0000 when h2 <= 2: // 00, 01, 02
                case 0b0001 when h2 <= 7 && h2 != 4: // 10, 11, 12, 13, 15, 16, 17
                case 0b0010 when h2 <= 2: // 20, 21, 22
                case 0b1001: // 90, 91, 92, 93, 94, 95, 96, 97, 98, 99
                    return 2;

                case 0b0010 when h2 >= 3 && h2 <= 5: // 23, 24, 25
                case 0b0111 when h2 == 1: // 71
                    return 3;

                case 0b0111 when h2 == 0 || h2 == 2: // 70, 72
                case 0b1000 when h2 <= 2: // 80, 81, 82
                    return 4;

                default:
                    throw new FormatException("Invalid Size");
            }

        }
    }
}
