/*
 * Builds and parses SSCC values, which are 18 digits in all: an extension digit, a company prefix,
 * a zero-padded serial and a trailing check digit. ComposeSscc checks each part, lays them out to
 * 17 digits and appends the computed check digit. The composing constructor then skips validation.
 * The serial limits follow from the company prefix lengths.
 */
#nullable disable
namespace Evribex.Tracking.Logistic.GS1
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text;

    public class NakedSscc : Evribex.Tracking.Logistic.GS1.NakedApplicationIdentifier
    {
        public const long MinSerial = 0;

        public static int MinPrefixLength { get; } = 6;

        public NakedSscc(string value)

            : base(value, NakedSscc.MetaData)
        {
        }

        /// <summary>
        /// previouslyChecked is true because ComposeSscc has already checked every part and
        /// computed the check digit.
        /// </summary>
        public NakedSscc(
            sbyte ssccExtensionDigit,
            string companyPrefix,
            long serial)
            : base(NakedSscc.ComposeSscc(ssccExtensionDigit, companyPrefix, serial), MetaData, previouslyChecked: true)
        {
        }

        public static bool IsValidSerial(long serial) => serial >= MinSerial && serial <= MaxSerial;

        public static string ComposeSscc(
            sbyte ssccExtensionDigit,
            string companyPrefix,
            long serial)
        {
            if (false == NakedSscc.IsValidSerial(serial))
            {
                throw new ArgumentOutOfRangeException("serial", serial, $"Serial must be between 1 and {NakedSscc.MaxSerial}");
            }

            if (ssccExtensionDigit < 0 || ssccExtensionDigit > 9)
            {
                throw new ArgumentOutOfRangeException("ssccExtensionDigit", ssccExtensionDigit, "SSCC extension digit must be between 0 and 9");
            }

            var (isValid, reason) = CompanyPrefixTools.IsValidInternal(companyPrefix);
            if (false == isValid)
            {
                throw new ArgumentOutOfRangeException("companyPrefix", companyPrefix, reason);
            }

            // The format pads the serial with zeros to at least MinSerialLength digits.
            var serialString = serial.ToString(SerialFormat);
            var sb = new StringBuilder(17);
            sb.Append((char)('0' + ssccExtensionDigit));
            sb.Append(companyPrefix);
            // Zeros fill the gap so that the extension digit, prefix and serial total 17 digits.
            // For example, extension 3 plus a 7-digit prefix leaves 9 digits for padding and
            // serial. If the parts are too long, the count is negative and StringBuilder throws
            // ArgumentOutOfRangeException.
            sb.Append('0', 17 - sb.Length - serialString.Length);
            sb.Append(serialString);
            if (sb.Length != 17)
            {
                throw new ArgumentOutOfRangeException($"companyPrefix {companyPrefix} or serial {serial} are too long");
            }

            var unfinished = sb.ToString();
            // The check digit is calculated over the 17 digits and appended as the 18th.
            var checkDigit = (char)('0' + GS1CheckDigit.CalculateCheckDigit(unfinished));
            var result = unfinished + checkDigit;
            return result;
        }

    private NakedSscc()
    {
    }

    private static NakedSscc New() => new NakedSscc();

    /// <summary>
    /// Method to check whether the parameter is a SSCC
    /// </summary>
    /// <param name="code">A naked code</param>
    /// <returns>Whether the SSCC is valid or not.</returns>
    public static bool TryParse(string code, ParseOptions options, [NotNullWhen(true)]out NakedSscc naked)
            => NakedApplicationIdentifier.TryParse(code, New, MetaData, options, out naked);

    public static AI.IMetaData MetaData { get; } = Evribex.Tracking.Logistic.GS1.AI.Definitions.First(d => d.AI == ApplicationIdentifier.Sscc);

        /// <summary>
        /// These statics initialise in textual order. MaxSerialLength must stay above MaxSerial,
        /// and MinSerialLength above SerialFormat, or the later ones would read 0.
        /// </summary>
        public static int MinSerialLength { get; } = 16 - CompanyPrefixTools.MaxPrefixLength;

        public static int MaxSerialLength { get; } = 16 - CompanyPrefixTools.MinPrefixLength;

        /// <summary>
        /// n digits allow a serial of n nines, so a MaxSerialLength of 10 gives 9999999999.
        /// </summary>
        public static long MaxSerial { get; } = long.Parse(new string('9', MaxSerialLength));

        private static readonly string SerialFormat = $"D{NakedSscc.MinSerialLength}";
    }
}
