/*
 * Packs and unpacks an SGTIN-198 value through BitStream. The layout is an 8-bit header, a 3-bit
 * filter, a 3-bit partition, a company prefix and item reference that share 44 bits, and a 140-bit
 * serial string, for 198 bits in all. Partition selects how the 44 bits are split. EAN joins the
 * prefix and item reference and appends a computed check digit.
 */
using System;

namespace Evribex.Zebra.MXDevice
{
    public class Sgtin198
    {

        #region Members

        /// <summary>
        /// Bit width of the company prefix for each Partition value 0 to 6. The item reference gets
        /// the rest of the 44 bits, for example 40 and 4 bits for Partition 0.
        /// </summary>
        private readonly int[] m_companyPrefixLen = new int[] { 40, 37, 34, 30, 27, 24, 20 };

        #endregion

        #region Properties

        public byte Header => 0x36;
        public byte Filter { get; set; }

        public byte Partition { get; set; }

        public Int64 CompanyPrefix { get; set; }

        public int ItemRef { get; set; }

        public string SerialNumber { get; set; }

        public long EAN
        {
            get
            {
                // Example with Partition 2, CompanyPrefix 1234 and ItemRef 56: 56 + 123400 gives
                // 123456. Its check digit is 5, so EAN returns 1234565.
                long ean = ItemRef + (CompanyPrefix * (int)Math.Pow(10, Partition));
                int checkDigit = CalculateCheckDigit(ean.ToString());
                return Convert.ToInt64(string.Format("{0}{1}", ean, checkDigit));
            }
            set
            {
                // The value is split exactly as given, with no check digit removed. With Partition
                // 2, 123456 gives CompanyPrefix 1234 and ItemRef 56.
                int partition = (int)Math.Pow(10, Partition);
                CompanyPrefix = value / partition;
                ItemRef = (int)(value % (long)partition);
            }
        }
        #endregion

        #region Creators
        public Sgtin198()
        {
        }
        public Sgtin198(byte[] sgtin)
        {

            BitStream bitStream = new BitStream(sgtin);
            // The fields are read in the same order and at the same widths as Encode writes them;
            // a wrong first byte throws before anything is assigned.
            if (bitStream.ReadByte(8) != Header)
            {
                throw new FormatException("The SGTIN-198 provided does not have the right header.");
            }

            Filter = bitStream.ReadByte(3);
            Partition = bitStream.ReadByte(3);
            int companyPrefixBits = GetCompanyPrefixBits();
            int itemRefBits = 44 - companyPrefixBits;
            CompanyPrefix = bitStream.ReadLong(companyPrefixBits);
            ItemRef = bitStream.ReadInt(itemRefBits);
            SerialNumber = bitStream.ReadString(140);
        }

        #endregion
        public byte[] Encode()
        {
            BitStream bitStream = new BitStream(25);
            bitStream.WriteByte(8, Header);
            bitStream.WriteByte(3, Filter);
            bitStream.WriteByte(3, Partition);
            int companyPrefixBits = GetCompanyPrefixBits();
            int itemRefBits = 44 - companyPrefixBits;
            bitStream.WriteLong(companyPrefixBits, CompanyPrefix);
            bitStream.WriteInt(itemRefBits, ItemRef);
            bitStream.WriteString(140, SerialNumber);
            return bitStream.ToByteArray();
        }

        public int GetCompanyPrefixBits()
        {
            // Only partitions 0 to 6 are valid; 7, the highest value 3 bits can hold, throws.
            if (Partition >= m_companyPrefixLen.Length)
            {
                throw new ArgumentOutOfRangeException("Partition");
            }
            return m_companyPrefixLen[Partition];
        }

        private int CalculateCheckDigit(string code)
        {
            int oddValues = 0;
            int evenValues = 0;
            bool isOdd = code.Length % 2 == 0;

            // Strings of 7 or 12 digits start with the lighter weight and 13 or 17 digits with
            // weight 3, so the rightmost digit always gets weight 3. Other lengths start with
            // weight 3 when their length is odd and with the lighter weight when it is even.
            if (code.Length == 7)
            {
                isOdd = true;
            }
            else if (code.Length == 12)
            {
                isOdd = true;
            }
            else if (code.Length == 13)
            {
                isOdd = false;
            }
            else if (code.Length == 17)
            {
                isOdd = false;
            }
            foreach (var charValue in code)
            {
                // Characters with no digit value return a negative number; they are skipped and do
                // not flip the weight.
                int value = (int)char.GetNumericValue(charValue);
                if (value >= 0)
                {
                    if (isOdd)
                    {
                        oddValues += value;
                    }
                    else
                    {
                        evenValues += value;
                    }
                    isOdd = !isOdd;
                }
            }
            // Example for "123456": the odd-weight digits 1+3+5 give 9 and the weight-3 digits
            // 2+4+6 give 12. 12*3+9 is 45, and the check digit is 10-5, which is 5.
            var total = (evenValues * 3) + oddValues;
            var check = (total % 10);
            if (check != 0)
            {
                //the checksum is 10-(sum%10)
                return 10 - check;
            }
            return check;
        }
    }
}
