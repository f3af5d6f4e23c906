/*
 * Encodes AI values into the bit layout that GS1BinaryReader decodes. When optimisations are on,
 * Write first emits each Gs1Optim group as an 8-bit key followed by its values without keys. It
 * then writes every remaining value in AI order as 4-bit key digits plus value. Digit-only values
 * become one integer, and other values get a 3-bit encoding tag. Variable lengths are prefixed by
 * a field sized from the AI's maximum length.
 */
#pragma warning disable CS8629

using System.Collections.Generic;
using System.Linq;
using static Evribex.Tracking.Logistic.GS1.AI;
using static Evribex.Tracking.Logistic.GS1.Compression.GS1Alphabet;

namespace Evribex.Tracking.Logistic.GS1.Compression
{
    internal static class GS1BinaryWriter
    {
        private static void WriteBinaryValue(BitStreamWriter dest, string char_str, GS1Alphabet.IConverter converter)
        {
            byte bitsPerChar = converter.BinarySize;
            foreach (char c in char_str)
            {
                dest.Write(converter.GetBits(c), bitsPerChar);
            }
        }

        private static void WriteWithEncoding(BitStreamWriter dest, string char_str, bool fixedLength,  byte maxLength)
        {
            // The 3-bit tag here is the same one the reader reads for non-digit AIs; int_repr is
            // used only when the value is all numeric.
            Type enc_type = DetermineEncoding(char_str, out ulong int_repr);
            dest.Write((byte)enc_type, 3);

            if(enc_type == Type.AllNum)
            {
                WriteInt(dest, int_repr, char_str.Length, fixedLength, maxLength);
            } 
            else 
            {
                if(!fixedLength) WriteVariableLength(dest, (byte)char_str.Length, maxLength);
                IConverter converter = GetConverter(enc_type);
                WriteBinaryValue(dest, char_str, converter);
            }
        }

        private static void WriteInt(BitStreamWriter dest, ulong value, int stringLength, bool fixedLength, byte maxLength)
        {
            int integerLength;
            if (fixedLength)
            {
                // A fixed-length value's integer width comes from maxLength, because the reader
                // takes MaxLength as the length and writes no length field.
                integerLength = BinaryUtils.NumberOfValueBits(maxLength);
            }
            else
            {
                integerLength = BinaryUtils.NumberOfValueBits((byte)stringLength);
                WriteVariableLength(dest, (byte)stringLength, maxLength);
            }

            dest.Write(value, integerLength);
        }


        public static void WriteVariableLength(BitStreamWriter dest, byte valueLength, byte maxLength)
        {
            int lengthFieldSize = BinaryUtils.NumberOfLengthBits(maxLength);
            dest.Write(valueLength, lengthFieldSize);
        }

        public static void WriteGS1AIKey(this BitStreamWriter dest, string key)
        {
            // Each key digit goes out as its numeric value in 4 bits, so "3102" becomes the
            // nibbles 3, 1, 0, 2.
            foreach (char c in key) dest.Write((byte)(c - '0'), 4);
        }

        public static void WriteValue(this BitStreamWriter dest, IValue value)
        {
            if (value.MetaData is not { } metaData) return;

            if (value.MetaData.IsDigit)
            {
                // ulong.Parse throws on non-digits or on values too large for 64 bits.
                ulong integerRepr = ulong.Parse(value.Value);
                WriteInt(dest, integerRepr, value.Value.Length, value.MetaData.IsFixedLength, (byte)value.MetaData.Type.MaxLength);

            }
            else
            {
                WriteWithEncoding(dest, value.Value, value.MetaData.IsFixedLength, (byte)value.MetaData.Type.MaxLength);
            }
        }

        public static void WriteNonGs1Value(this BitStreamWriter dest, string key, string value)
        {
            // A non-GS1 entry is a 0b1111 marker, a 7-bit key length, the key in Safe64
            // characters, and a 7-bit value length. The value is then written as fixed length at
            // its own length, so no second length field follows.
            dest.Write((byte)0b1111, 4);
            dest.Write((byte)key.Length, 7);
            WriteBinaryValue(dest, key, Safe64Converter);
            dest.Write((byte)value.Length, 7);
            WriteWithEncoding(dest, value, true, (byte)value.Length);
        }

        public static (List<byte> bytes, int realBitLength) Write(IEnumerable<IValue> values, bool useOptimisations)
        {
            var bytes = new List<byte>();
            var writer = new BitStreamWriter(bytes);
            // ToDictionary throws if two values share an AI.
            var valueById = values.ToDictionary(v => v.AI);
            
            if (useOptimisations)
            {
                // ExtractOptimizationsFrom removes grouped AIs from valueById, which is why the
                // loop below writes only the values left over.
                var optimizedGroups = Gs1Optim.ExtractOptimizationsFrom(valueById);

                foreach (var optimizedGroup in optimizedGroups)
                {
                    // Example: key 0b1010 is written as 00001010, which the reader splits into h1
                    // 0 and h2 10; a non-digit nibble marks it as a group key.
                    writer.Write(optimizedGroup.Key, 8);

                    foreach (var optimizedGroupValue in optimizedGroup.Values)
                    {
                        writer.WriteValue(optimizedGroupValue);
                    }
                }    
            }
            

            foreach (var value in valueById.Values.OrderBy(v => v.AI))
            {
                writer.WriteGS1AIKey(value.AI.ToIdString());
                writer.WriteValue(value);
            }

            // The bit count tells a caller how many bits of the last byte hold data when the total
            // is not a multiple of 8.
            return (bytes, writer.WrittenBitsCount);
        }
    }
}
