using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.GS1.Compression
{
    /// <summary>
    /// Reads values of up to 67 bits from a byte array, most significant bit first.
    /// </summary>
    internal class BitStreamReader
    {
        private readonly byte[] bytes;
        private readonly uint bitLength;
        private uint position;

        public BitStreamReader(byte[] bytes, uint bitLength)
        {
            this.bytes = bytes ?? throw new ArgumentNullException(nameof(bytes));
            if (bitLength > (uint)bytes.Length * 8) throw new ArgumentOutOfRangeException(nameof(bitLength));
            this.bitLength = bitLength;
        }

        public bool EndOfStream => position >= bitLength;

        /// <summary>
        /// The bits left to read.
        /// </summary>
        public uint BufferLengthInBits => bitLength - position;

        public byte ReadByte(int bits) => bits > 8 ? throw new ArgumentOutOfRangeException(nameof(bits)) : (byte)ReadUInt64(bits);

        /// <summary>
        /// Reads a value of the given width; bits above the 64th must be zero.
        /// </summary>
        public ulong ReadUInt64(int bits)
        {
            if (bits < 0 || bits > BufferLengthInBits) throw new ArgumentOutOfRangeException(nameof(bits), "Not enough bits left in the stream");
            ulong value = 0;
            for (int i = 0; i < bits; i++, position++)
            {
                int bit = (bytes[position >> 3] >> (7 - (int)(position & 7))) & 1;
                if (bits - i > 64 && bit != 0) throw new OverflowException("Value exceeds 64 bits");
                value = (value << 1) | (uint)bit;
            }
            return value;
        }
    }

    /// <summary>
    /// Appends values of up to 67 bits to a byte list, most significant bit first.
    /// </summary>
    internal class BitStreamWriter
    {
        private readonly List<byte> bytes;
        private int freeBitsInLastByte;

        public BitStreamWriter(List<byte> bytes) : this(bytes, 0)
        {
        }

        /// <summary>
        /// Appends after the bits already in the list; the last byte has the given number of unused low bits.
        /// </summary>
        public BitStreamWriter(List<byte> bytes, int freeBitsInLastByte)
        {
            this.bytes = bytes ?? throw new ArgumentNullException(nameof(bytes));
            this.freeBitsInLastByte = freeBitsInLastByte;
        }

        public int WrittenBitsCount => bytes.Count * 8 - freeBitsInLastByte;

        public void Write(byte value, int bits) => Write((ulong)value, bits);

        /// <summary>
        /// Writes the low bits of the value; widths above 64 write zeros first.
        /// </summary>
        public void Write(ulong value, int bits)
        {
            for (int i = bits - 1; i >= 0; i--)
            {
                if (freeBitsInLastByte == 0)
                {
                    bytes.Add(0);
                    freeBitsInLastByte = 8;
                }
                freeBitsInLastByte--;
                if (i < 64 && ((value >> i) & 1) != 0)
                    bytes[bytes.Count - 1] |= (byte)(1 << freeBitsInLastByte);
            }
        }
    }
}
