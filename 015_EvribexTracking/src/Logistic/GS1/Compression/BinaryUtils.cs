/*
 * Converts between bit streams and the 64-character GS1 alphabet, six bits per character, and
 * sizes numeric fields in bits. ReadB64 and BitsFromBase64 expand a string into bits.
 * ToGS1Base64String pads a written bit count up to a multiple of six and maps each six-bit group
 * back to a character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evribex.Tracking.Logistic.GS1.Compression
{

    public static class BinaryUtils
    {
        public const string CHAR_TO_ESCAPE = "#/%&+,!()*':;<=>?";

        /// <summary>
        /// Get the number of bits required to store the length in bits of a numerical field
        /// </summary>
        internal static int NumberOfLengthBits(byte length)
        {
            // The +0.01 pushes exact powers of two up by one bit: length 8 gives log2 = 3, so 4
            // bits, which is enough to hold the value 8 itself.
            int numberOfLengthBits = (int)Math.Ceiling(Math.Log(length) / Math.Log(2) + 0.01);
            return numberOfLengthBits;
        }

        internal static int NumberOfValueBits(byte valueLengthInBase10)
        {
            // The digit count is multiplied by log2(10) and rounded up: 3 digits give 9.97 + 0.01,
            // so 10 bits, which covers 999 < 1024.
            int numberOfValueBits = (int)(Math.Ceiling(valueLengthInBase10 * Math.Log(10) / Math.Log(2) + 0.01));
            return numberOfValueBits;
        }

        public static string BitsFromBase64(string b64)
        {        
            return string.Join("", b64.Select(c => Convert.ToString(GS1Alphabet.Safe64Converter.GetBits(c), 2).PadLeft(6, '0')));
        }

        internal static BitStreamReader ReadB64(string b64)
        {
            List<byte> sinkBytes = new List<byte>();
            BitStreamWriter sink = new BitStreamWriter(sinkBytes, 0);
            foreach (var octet in b64.Select(GS1Alphabet.Safe64Converter.GetBits))
                sink.Write(octet, 6);

            // The reader is limited to six bits per character, so it does not read the zero bits
            // left over in the last byte.
            var reader = new BitStreamReader(sinkBytes.ToArray(), (uint)(b64.Length * 6));
            return reader;
        }

        public static string ToGS1Base64String(byte[] bytes, int written)
        {
            if (written % 6 != 0)
            {
                var list = bytes.ToList();
                BitStreamWriter bsw = new BitStreamWriter(list, bytes.Length * 8 - written);
                // Appends zero bits up to the next multiple of six. For example, 16 written bits
                // get 2 more, giving 18 bits and three characters.
                bsw.Write(0, 6 - (written % 6));
                written = bsw.WrittenBitsCount;
                bytes = list.ToArray();
            }

            var reader = new BitStreamReader(bytes, (uint)written);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (!reader.EndOfStream)
            {
                byte octet = reader.ReadByte(6);                
                sb.Append(GS1Alphabet.Safe64Converter.GetChar(octet));
            }

            return sb.ToString();
        }
    }
}
