/*
 * Reads and writes values of any bit width in a byte array, most significant bit first, through
 * static helpers that take an explicit bit index and through instance methods that use a Position
 * cursor. Each instance method checks that Position plus the width does not pass Count, calls the
 * matching static helper at Position, and then advances Position by the width. On the static side,
 * the byte, short and int writers pass through WriteLong, which calls WriteBit once per bit, and
 * the readers build values the same way through ReadLong and ReadBit. Strings are packed as 7-bit
 * ASCII characters.
 */
using System;
using System.Text;

namespace Evribex.Zebra.MXDevice
{
    public class BitStream
    {
        private readonly byte[] m_data;
        public static void WriteBit(byte[] data, int index, byte value)
        {
            // Bit 0 of the stream is the high bit of byte 0, so index 10 gives c = 1 and b = 5,
            // which is mask 0x20 in the second byte.
            var b = 7 - index % 8; //reverse the bit location within the byte
            var c = index / 8;
            if (value == 0)
            {
                // Any nonzero value sets the bit; only 0 clears it, and the other bits of the byte
                // are kept.
                data[c] &= (byte)~(1 << b); //clear
            }
            else
            {
                data[c] |= (byte)(1 << b);
            }
        }
        public static void WriteByte(byte[] data, int index, int bits, byte value)
        {
            if (bits < 0 && bits > 8)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            WriteLong(data, index, bits, value);
        }
        public static void WriteShort(byte[] data, int index, int bits, short value)
        {
            if (bits < 0 && bits > 16)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            WriteLong(data, index, bits, value);
        }
        public static void WriteInt(byte[] data, int index, int bits, int value)
        {
            if (bits < 0 && bits > 32)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            WriteLong(data, index, bits, value);
        }
        public static void WriteLong(byte[] data, int index, int bits, long value)
        {
            if (bits < 0 && bits > 64)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            // Writes only the low `bits` bits of value, highest first, and ignores any higher
            // bits; bits = 3 with value 5 (binary 101) writes 1, 0, 1 at index, index+1 and
            // index+2.
            for (var n = 0; n < bits; n++)
            {
                //             Shift n bits to the right to read nth bit 
                var it = bits - n - 1;
                // Masks bit `it` and shifts it down, so bitVal is always 0 or 1.
                var bitVal = (byte)((value & (1L << it)) >> it);
                WriteBit(data, index + n, bitVal);
            }
        }
        public static void WriteString(byte[] data, int index, int bits, string value)
        {
            if (bits < 0)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            // Each character takes 7 bits, so any bits % 7 leftover bits are not written, and when
            // the string is shorter, the bits after it keep their old content.
            var bytesToWrite = bits / 7;
            var defaultBytes = Encoding.Default.GetBytes(value);
            // Conversion to ASCII makes each character a single byte below 0x80, so it fits in 7
            // bits.
            var asciiBytes = Encoding.Convert(Encoding.Default, Encoding.ASCII, defaultBytes);
            bytesToWrite = Math.Min(bytesToWrite, asciiBytes.Length);
            for (var i = 0; i < bytesToWrite; i++)
            {
                // WriteByte with 7 bits writes the low 7 bits of each character byte.
                WriteByte(data, index + i * 7, 7, asciiBytes[i]);
            }
        }
        public static byte ReadBit(byte[] data, int index)
        {
            var b = 7 - index % 8; //reverse the bit location within the byte
            var c = index / 8;
            // Returns 0 or 1; index / 8 must lie within data.
            return (byte)((data[c] & (1 << b)) >> b);
        }
        public static byte ReadByte(byte[] data, int bitOffset, int bits)
        {
            if (bits < 0 && bits > 8)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return (byte)ReadLong(data, bitOffset, bits);
        }
        public static short ReadShort(byte[] data, int bitOffset, int bits)
        {
            if (bits < 0 && bits > 16)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            // The cast keeps the low 16 bits, so reading 16 one-bits returns -1, while fewer bits
            // are never sign-extended: 8 one-bits give 255.
            return (short)ReadLong(data, bitOffset, bits);
        }
        public static int ReadInt(byte[] data, int bitOffset, int bits)
        {
            if (bits < 0 && bits > 32)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return (int)ReadLong(data, bitOffset, bits);
        }
        public static long ReadLong(byte[] data, int bitOffset, int bits)
        {
            if (bits < 0 && bits > 64)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            long result = 0;
            for (var n = 0; n < bits; n++)
            {
                // Shifting the result left before OR-ing in the next bit rebuilds a big-endian
                // value, so the bits 1, 0, 1 give 5.
                result = (result << 1) | ReadBit(data, bitOffset + n);
            }
            return result;
        }
        public static string ReadString(byte[] data, int bitOffset, int bits)
        {
            if (bits < 0)
            {
                throw new ArgumentOutOfRangeException("bits");
            }

            // Only whole characters can be read, for example 14 bits for 2 characters.
            if (bits % 7 != 0)
            {
                throw new ArgumentException("string read should be reading a multiple of 7", "bits");
            }
            // Limits the character count to the bits left in data: with 4 bytes and bitOffset 4,
            // ceil(28 / 7) = 4, so bits = 35 yields min(35, 28) / 7 = 4 characters.
            var bytesMayBeAvilable = (int)Math.Ceiling((data.Length * 8.0 - bitOffset) / 7.0);
            var numChars = Math.Min(bits, bytesMayBeAvilable * 7) / 7;
            var ascii = new byte[numChars];
            for (int i = 0; i < numChars; i++)
            {
                ascii[i] = ReadByte(data, bitOffset + i * 7, 7);
            }
            var def = Encoding.Convert(Encoding.Default, Encoding.ASCII, ascii);
            // Trailing NUL characters, such as those from a zero-filled buffer, are removed from
            // the result.
            return Encoding.Default.GetString(def).TrimEnd('\0');
        }
        /// <summary>
        /// Keeps the caller's array reference, so instance writes change that array.
        /// </summary>
        public BitStream(byte[] data)
        {
            this.m_data = data;
        }

        /// <summary>
        /// Starts with a zero-filled buffer of bytes * 8 bits.
        /// </summary>
        public BitStream(int bytes)
        {
            this.m_data = new byte[bytes];
        }
        /// <summary>
        /// Bit offset of the next read or write. It changes only through Reset, Seek and the
        /// instance read and write methods.
        /// </summary>
        public int Position
        {
            get;
            private set;
        }
        public int Count
        {
            get
            {
                return m_data.Length * 8;
            }
        }
        public void Reset()
        {
            Position = 0;
        }
        public void Seek(int bits)
        {
            CheckPosition(bits);
            Position = bits;
        }

        /// <summary>
        /// pos equal to Count passes, so an operation that ends exactly on the last bit, or
        /// Seek(Count), succeeds.
        /// </summary>
        private void CheckPosition(int pos)
        {
            if (pos > Count)
            {
                throw new System.IO.EndOfStreamException(string.Format("Tried to access past the end of the BitStream (pos = {0}, size = {1}).", pos, Count));
            }
        }

        public void WriteBit(byte value)
        {
            CheckPosition(Position + 1);
            // Position++ writes at the current bit and then advances one bit.
            WriteBit(m_data, Position++, value);
        }
        public void WriteByte(int bits, byte value)
        {
            CheckPosition(Position + bits);
            WriteByte(m_data, Position, bits, value);
            Position += bits;
        }
        public void WriteShort(int bits, short value)
        {
            CheckPosition(Position + bits);
            WriteShort(m_data, Position, bits, value);
            Position += bits;
        }
        public void WriteInt(int bits, int value)
        {
            CheckPosition(Position + bits);
            WriteInt(m_data, Position, bits, value);
            Position += bits;
        }
        public void WriteLong(int bits, long value)
        {
            CheckPosition(Position + bits);
            WriteLong(m_data, Position, bits, value);
            Position += bits;
        }
        public void WriteString(int bits, string value)
        {
            CheckPosition(Position + bits);
            WriteString(m_data, Position, bits, value);
            // Position moves by the full bits even when the string fills fewer characters.
            Position += bits;
        }
        public byte ReadBit()
        {
            CheckPosition(Position + 1);
            return ReadBit(m_data, Position++);
        }
        public byte ReadByte(int bits)
        {
            CheckPosition(Position + bits);
            var result = ReadByte(m_data, Position, bits);
            Position += bits;
            return result;
        }
        public short ReadShort(int bits)
        {
            CheckPosition(Position + bits);
            var result = ReadShort(m_data, Position, bits);
            Position += bits;
            return result;
        }
        public int ReadInt(int bits)
        {
            CheckPosition(Position + bits);
            var result = ReadInt(m_data, Position, bits);
            Position += bits;
            return result;
        }
        public long ReadLong(int bits)
        {
            CheckPosition(Position + bits);
            var result = ReadLong(m_data, Position, bits);
            Position += bits;
            return result;
        }
        public string ReadString(int bits)
        {
            CheckPosition(Position + bits);
            var result = ReadString(m_data, Position, bits);
            Position += bits;
            return result;
        }
        /// <summary>
        /// Returns the backing array itself, not a copy.
        /// </summary>
        public byte[] ToByteArray()
        {
            return m_data;
        }
        public override string ToString()
        {
            return m_data.ToString();
        }

    }
}
