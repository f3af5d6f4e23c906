/*
 * Decodes one free key/value entry from the compressed bit stream into a NonGS1Value, whose AI is
 * always Unknown and whose metadata is always null. The key length comes from the header byte plus
 * three more bits, and the key characters are read with the Safe64 alphabet. A 7-bit value length
 * and a 3-bit alphabet type then decide how the value is read: all-numeric values are read as one
 * packed integer, and every other type is read character by character through that type's
 * converter.
 */
using System.Globalization;
using System.Text;
using static Evribex.Tracking.Logistic.GS1.AI;
using static Evribex.Tracking.Logistic.GS1.Compression.GS1Alphabet;

namespace Evribex.Tracking.Logistic.GS1.Compression
{
    internal static partial class GS1BinaryReader
    {
        private class NonGS1Value : IValue
        {
            public string ParsedId { get; internal init; }
            public ApplicationIdentifier AI => ApplicationIdentifier.Unknown;
            public int Position { get; internal init; }
            public IMetaData MetaData => null;
            public string Value { get; internal init; }
        }

        /// <summary>
        /// Reads a free key-value pair as GS1BinaryWriter.WriteNonGs1Value writes it; the low nibble of
        /// h1h2 holds the first four of the seven key-length bits.
        /// </summary>
        private static IValue ReadNonGS1Value(BitStreamReader reader, byte h1h2, int position)
        {
            // Example: a low nibble of 0010 and next bits 101 give (2 << 3) | 5 = 21 key
            // characters, so a key can be at most 127 characters.
            int keyLength = (h1h2 & 0xF) << 3 | reader.ReadByte(3);
            var key = new StringBuilder();
            for (int i = 0; i < keyLength; i++)
                key.Append(Safe64Converter.GetChar(reader.ReadByte(Safe64Converter.BinarySize)));

            int valueLength = reader.ReadByte(7);
            var type = (GS1Alphabet.Type)reader.ReadByte(3);
            string value;
            if (type == GS1Alphabet.Type.AllNum)
            {
                // The integer loses leading zeros, so PadLeft restores them to valueLength digits:
                // 7 read for a 3-digit value becomes "007".
                value = reader.ReadUInt64(BinaryUtils.NumberOfValueBits((byte)valueLength))
                    .ToString(CultureInfo.InvariantCulture).PadLeft(valueLength, '0');
            }
            else
            {
                var converter = GetConverter(type);
                var sb = new StringBuilder();
                for (int i = 0; i < valueLength; i++)
                    sb.Append(converter.GetChar(reader.ReadByte(converter.BinarySize)));
                value = sb.ToString();
            }

            // Position is the caller's index for this entry and is passed through unchanged.
            return new NonGS1Value { ParsedId = key.ToString(), Value = value, Position = position };
        }
    }
}
