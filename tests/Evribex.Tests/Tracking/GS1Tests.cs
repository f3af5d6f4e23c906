/*
 * Checks the GS1 parsing and building helpers against one fixed GTIN. The tests cover element
 * strings with the group separator, Digital Link URIs and their compressed form, check digits,
 * naked GTIN and SSCC values, and converting between GLN and SGLN. They also cover turning
 * item-type names into minimal serialized codes and making every parser refuse malformed input
 * without throwing.
 */
using System;
using System.Linq;
using Evribex.Tracking.Logistic;
using Evribex.Tracking.Logistic.GS1;
using Xunit;

namespace Evribex.Tests.Tracking
{
    public class GS1Tests
    {
        /// <summary>
        /// A 14-digit GTIN whose last digit, 1, is the check digit computed in
        /// CheckDigit_is_calculated_and_validated.
        /// </summary>
        private const string Gtin = "04012345678901";
        /// <summary>
        /// The ASCII group separator ends a variable-length field, such as the lot, before the next
        /// application identifier.
        /// </summary>
        private const char GS = '\u001d';

        [Fact]
        public void ElementString_parses_gtin_batch_and_serial()
        {
            // "]d2" is the GS1 DataMatrix symbology prefix. AI 01 has a fixed length, so no
            // separator follows the GTIN, and the serial comes last, so it needs none.
            var es = ElementString.Parse($"]d201{Gtin}10LOT1{GS}21SER42");

            Assert.IsType<SGtinElementString>(es);
            Assert.Equal(Gtin, es.GetValue(ApplicationIdentifier.Gtin));
            Assert.Equal("LOT1", es.GetValue(ApplicationIdentifier.Lot));
            Assert.Equal("SER42", es.GetValue(ApplicationIdentifier.Ser));
        }

        [Fact]
        public void ElementStringBuilder_builds_a_parsable_code()
        {
            var builder = new ElementStringBuilder();
            Assert.True(builder.TryAdd(ApplicationIdentifier.Gtin, Gtin));
            // An application identifier can also be given as its raw two-digit string.
            Assert.True(builder.TryAdd("10", "LOT1"));
            Assert.True(builder.TryAdd(ApplicationIdentifier.Ser, "SER42"));
            // A second serial is refused because the builder already holds AI 21.
            Assert.False(builder.TryAdd(ApplicationIdentifier.Ser, "OTHER"));

            var es = ElementString.Parse(builder.Code);
            Assert.Equal("SER42", es.GetValue(ApplicationIdentifier.Ser));
            // The human-readable form wraps each identifier in parentheses and leaves out the
            // separators.
            Assert.Equal($"(01){Gtin}(10)LOT1(21)SER42", es.ToHumanReadable());
        }

        [Fact]
        public void DigitalLink_parses_path_and_query()
        {
            // AI 01 and AI 21 come from the path, and AI 17, the expiry date, comes from the query
            // string.
            var dl = DigitalLink.Parse($"https://id.gs1.org/01/{Gtin}/21/SER42?17=251231");

            Assert.IsType<SGtinDigitalLink>(dl);
            Assert.Equal("gtin", dl.PathName);
            Assert.Equal("SER42", dl.GetValue(ApplicationIdentifier.Ser));
            Assert.Equal("251231", dl.GetValue(ApplicationIdentifier.ExpiryDate));
            // The minimal serialized code keeps only the GTIN and the serial and drops any other
            // attributes.
            Assert.Equal($"01{Gtin}21SER42", ((IGS1SGtin)dl).ToMinimalSerializedCode());

            // A GTIN with a TPX code walks the second path the GTIN heads.
            Assert.Equal("upui-path", DigitalLink.Parse($"https://id.gs1.org/01/{Gtin}/235/TPX1").PathName);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DigitalLink_compresses_and_decompresses(bool useOptimisations)
        {
            var dl = DigitalLink.Parse($"https://id.gs1.org/01/{Gtin}/10/LOT1/21/SER42?17=251231");
            // The round trip runs both with and without the optimisations, so each compression
            // mode must decompress to the same values.
            var compressed = dl.Compress(useOptimisations);

            Assert.Equal(DigitalLink.Plausibility.PlausibleCompressed, DigitalLink.Check(compressed));
            var back = DigitalLink.Decompress(compressed);
            Assert.Equal(Gtin, back.GetValue(ApplicationIdentifier.Gtin));
            Assert.Equal("LOT1", back.GetValue(ApplicationIdentifier.Lot));
            Assert.Equal("SER42", back.GetValue(ApplicationIdentifier.Ser));
            Assert.Equal("251231", back.GetValue(ApplicationIdentifier.ExpiryDate));

            // With implicit decompression, Parse accepts the compressed text directly.
            var implicitly = DigitalLink.Parse(compressed.ToString(), ParseOptions.Default | ParseOptions.DigitalLink_ImplicitDecompression);
            Assert.Equal("SER42", implicitly.GetValue(ApplicationIdentifier.Ser));
        }

        [Fact]
        public void CheckDigit_is_calculated_and_validated()
        {
            // Weights 3 and 1 alternate from the right over 0401234567890 and give a sum of 89.
            // Rounding up to 90 leaves 1.
            Assert.Equal(1, GS1CheckDigit.CalculateCheckDigit("0401234567890"));
            Assert.True(GS1CheckDigit.ValidateCheckDigit(14, Gtin));
            // The same digits with 2 as the check digit fail.
            Assert.False(GS1CheckDigit.ValidateCheckDigit(14, "04012345678902"));
        }

        [Fact]
        public void NakedGtin_and_NakedSscc_are_recognised()
        {
            Assert.True(NakedGtin.IsValid(Gtin));
            Assert.False(NakedGtin.IsValid("04012345678902"));
            // The 13-digit constructor appends the computed check digit, which gives Gtin.
            Assert.Equal(Gtin, new NakedGtin("0401234567890").Value);

            var sscc = new NakedSscc(0, "4012345", 1);
            // Extension digit 0, company prefix 4012345 and serial reference 1 padded to nine
            // digits make 17 digits, and 6 is the check digit.
            Assert.Equal("040123450000000016", sscc.Value);
            // AllowMissingGS1Prefix lets the bare 18 digits parse without the (00) identifier.
            Assert.True(NakedSscc.TryParse(sscc.Value, ParseOptions.Default | ParseOptions.AllowMissingGS1Prefix, out var parsed));
            Assert.True(sscc.Equals(parsed));
        }

        [Fact]
        public void Gln_and_Sgln_convert_both_ways()
        {
            var gln = Gln.Parse("4012345000016");
            var sgln = gln.ToSgln("7");

            // The SGLN splits the GLN into company prefix and location reference, drops check
            // digit 6 and appends extension 7.
            Assert.Equal("urn:epc:id:sgln:4012345.00001.7", sgln.ToString());
            Assert.Equal("4012345000016", Sgln.Parse("urn:epc:id:sgln:4012345.00001.7").Gln13);
            // The lax check also accepts the dotted SGLN body without the URN prefix.
            Assert.True(Gln.IsValidGlnOrSglnLax("4012345.00001.0"));
        }

        [Fact]
        public void MinimalSerializedCode_is_derived_from_the_item_type()
        {
            // The lot and its separator are dropped, leaving only the GTIN and the serial.
            Assert.Equal($"01{Gtin}21SER42", $"01{Gtin}10LOT1{GS}21SER42".FromItemType("SGTINItems"));
            Assert.Equal($"01{Gtin}21SER42", $"https://id.gs1.org/01/{Gtin}/21/SER42".FromItemType("DigitalLinkSgtin"));
            // An unknown item-type name gives null rather than an exception.
            Assert.Null("whatever".FromItemType("NoSuchType"));
        }

        /// <summary>
        /// The inputs are empty text, free text, a non-numeric GTIN, a GTIN with a wrong check
        /// digit, non-GS1 web addresses and a Digital Link path the parsers must reject.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("not a code")]
        [InlineData("01ABC")]
        [InlineData("0104012345678902")]
        [InlineData("https://example.com/shop/item")]
        [InlineData("https://x.com/21/123")]
        [InlineData("https://id.gs1.org/01/04012345678901/22/CPV/uic-ext/1")]
        public void Malformed_codes_are_refused_without_a_crash(string code)
        {
            Assert.False(ElementString.TryParse(code, out _));
            // The code must also be refused under the lax option set once non-GS1 data is
            // disallowed.
            Assert.False(DigitalLink.TryParse(code, out _, ParseOptions.BriveriaLax & ~ParseOptions.DigitalLink_AllowNonGS1Data));
            Assert.False(DigitalLink.TryParse(code, out _));
            Assert.False(NakedGtin.TryParse(code, ParseOptions.Default, out _));
            Assert.False(Gln.TryParse(code, out _));
        }
    }
}
