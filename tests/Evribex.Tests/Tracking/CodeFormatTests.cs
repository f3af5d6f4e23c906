/*
 * Checks the TryParse entry points of four code formats: each test parses accepted samples,
 * compares the fields they yield, and feeds one near miss that must be rejected.
 */
using Evribex.Tracking.Logistic.Dorvera;
using Evribex.Tracking.Logistic.EuTpd;
using Evribex.Tracking.Logistic.Jalberex;
using Evribex.Tracking.Logistic.UrnPrd;
using Xunit;

namespace Evribex.Tests.Tracking
{
    public class CodeFormatTests
    {
        [Fact]
        public void EuTpdPack_resolves_the_issuing_country()
        {
            // The expected country IT appears as the third and fourth characters of the accepted
            // code.
            Assert.True(EuTpdPack.TryParse("LEITAABCDEFGHIJ", out var pack));
            Assert.Equal("IT", pack.Country);
            Assert.False(EuTpdPack.TryParse("NOT-A-TPD-CODE", out _));
        }

        [Fact]
        public void JalberexSparePart_round_trips()
        {
            // The first ten characters come back as ProductCode and the seven digits after them as
            // Quantity 42.
            const string code = "ABCDEFGHIJ0000042RT2SERIAL123456";
            Assert.True(JalberexSparePart.TryParse(code, out var part));
            Assert.Equal("ABCDEFGHIJ", part.ProductCode);
            Assert.Equal(42, part.Quantity);
            // The accepted code has 2 after RT and reads as Box 1; the rejected code differs only
            // by a 0 in that place.
            Assert.Equal("Box 1", part.UnitTypeLevel);
            Assert.Equal(code, part.Code);
            Assert.False(JalberexSparePart.TryParse("ABCDEFGHIJ0000042RT0SERIAL123456", out _));
        }

        [Fact]
        public void DorveraCard_reads_product_and_serial()
        {
            // The p and code query parameters become ProductCode and SerialNumber.
            Assert.True(DorveraCard.TryParse("https://www.dorvera.com/warranty?p=P100&code=S200", out var card));
            Assert.Equal("P100", card.ProductCode);
            Assert.Equal("S200", card.SerialNumber);
            // The same path and query on another host are rejected, so the host is part of the
            // format.
            Assert.False(DorveraCard.TryParse("https://www.example.com/warranty?p=P100&code=S200", out _));
        }

        [Fact]
        public void ProductUrns_parse_to_their_kind()
        {
            Assert.True(EvribexPrdUrn.TryParse("urn:evribex:id:prd:gtin:04012345678901", out var gtin));
            Assert.Equal("04012345678901", gtin.GetGtin());
            Assert.Equal("urn:evribex:id:prd:gtin:04012345678901", gtin.ToString());

            // The bv form adds a barcode variant after a dot, while GetGtin still returns only the
            // 14 digits before it.
            Assert.True(EvribexPrdUrn.TryParse("urn:evribex:id:prd:gtin:bv:04012345678901.07", out var bv));
            Assert.Equal("04012345678901", bv.GetGtin());
            Assert.Equal("07", bv.GetBarcodeVariant());
            // ToString rebuilds each URN exactly as parsed.
            Assert.Equal("urn:evribex:id:prd:gtin:bv:04012345678901.07", bv.ToString());

            Assert.True(EvribexPrdUrn.TryParse("urn:evribex:id:prd:msku:M-1", out var msku));
            Assert.Equal("M-1", msku.GetMSku());
            Assert.False(EvribexPrdUrn.TryParse("urn:other:gtin:1", out _));
        }
    }
}
