/*
 * Tests the engine that turns a scanned code into items. It runs on a fresh Realm from ServerTest,
 * where the constructor seeds item type descriptors and one country code format. The engine is
 * taken from a service collection holding the gate, an SsccService over the server facade and null
 * loggers. Server lookups therefore write into the same store the tests read back. Each test calls
 * ResolveCode in Commissioning mode with settings that look products up by GTIN only and accept
 * all code types.
 */
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Evribex.Tests.Mobile
{
    public class ResolverTests : ServerTest
    {
        private readonly IResolverEngine engine;

        public ResolverTests()
        {
            var gate = NewGate();
            using (var realm = gate.GetInstance())
            {
                realm.Write(() =>
                {
                    // The server's descriptors: an item type's value is its descriptor's id.
                    foreach (var type in new[] { ItemType.Sgtin, ItemType.Sscc, ItemType.Regex, ItemType.TpdPack, ItemType.DigitalLink, ItemType.JalberexSparePart, ItemType.Supi12 })
                    {
                        // The id and priority of each descriptor are the enum's byte value. Only
                        // the Regex type gets an expression, which matches REG plus six digits
                        // captured as AI21.
                        realm.Add(new RItemTypeDescriptor { ItemTypeId = (byte)type, Name = type.ToString(), Priority = (byte)type,
                            RegularExpression = type == ItemType.Regex ? @"^REG(?<AI21>\d{6})$" : null });
                    }

                    // The key is built from the format id and the country. This format accepts TPD
                    // followed by ten uppercase letters or digits.
                    realm.Add(new RCodeFormat { Pk = RCodeFormat.BuildKey(1, "FR"), CodeFormatId = 1, IsoCountryCode = "FR", RegularExpression = "^TPD[A-Z0-9]{10}$" });
                });
            }

            engine = new ServiceCollection()
                .AddSingleton(gate)
                .AddSingleton(new SsccService(facade, gate, null, NullLogger<SsccService>.Instance))
                .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>))
                .AddResolverEngine()
                .BuildServiceProvider()
                .GetRequiredService<IResolverEngine>();
        }

        /// <summary>
        /// Only the pallet mode varies. The SSCC content test passes Automatic, and all other tests
        /// use None.
        /// </summary>
        private static ResolverSettings Settings(ResolverSettings.PalletResolvingModes pallets = ResolverSettings.PalletResolvingModes.None) =>
            ResolverSettings.GetDefault(ResolverSettings.ProductLookupModeTypes.GtinOnly, ResolverSettings.ProductScopes.Any,
                ResolverSettings.AcceptedCodeTypes.All, pallets, ResolverSettings.PalletResolvingForEvents.None);

        [Theory]
        [InlineData("010950600013435221ABC123", ItemType.Gtin2DTrackedItem)]
        [InlineData("01095060001343521012345678\u001d21123456\u001d802012345678", ItemType.BatchNok)]
        [InlineData("00106141411234567897", ItemType.GSCode)]
        [InlineData("REG123456", ItemType.Gtin1DTrackedItem)]
        [InlineData("TPDAB12345678", ItemType.TpdPack)]
        [InlineData("https://id.gs1.org/01/09506000134352/21/ABC123", ItemType.DigitalLink)]
        [InlineData("PARTNO00010000005RT1SERIAL000001", ItemType.JalberexSparePart)]
        [InlineData("ABCDEFGHJKLM", ItemType.Supi12)]
        public async Task EachCodeFamilyIsResolvedByItsResolver(string code, ItemType type)
        {
            var result = await engine.ResolveCode(code, ScanModes.Commissioning, Settings());

            // Exactly one item must come out, and its ItemTypeId is the enum's byte value.
            Assert.Equal((byte)type, result.Items.Single().ItemTypeId);
        }

        [Fact]
        public async Task AProductWithoutVariantIsNotFoundForACodeWithOne()
        {
            using (var realm = NewGate().GetInstance())
                realm.Write(() => realm.Add(new RProduct { ProductId = 1, ProductCode = "P1", BarcodeNumber = "09506000134352", BarcodeVariant = null, Description = "Product one" }));

            // The code carries AI 01 with the product's GTIN, AI 20 with variant 01 and AI 21 with
            // serial ABC009.
            var result = await engine.ResolveCode("0109506000134352200121ABC009", ScanModes.Commissioning, Settings());

            // As in Realm, the product's null variant matches no variant: the item is of an unknown product.
            Assert.Equal("Unknown", result.Items.Single().ProductCode);
        }

        [Fact]
        public async Task AnUnknownCodeGivesNoItem()
        {
            var result = await engine.ResolveCode("not a code", ScanModes.Commissioning, Settings());

            // Items may be null for a code that nothing resolves, so null counts as empty.
            Assert.Empty(result.Items ?? Enumerable.Empty<RItem>());
        }

        [Fact]
        public async Task AnSsccsContentIsAskedOfTheServerAndStored()
        {
            // This is the server's answer to the aggregation content request: one parent SSCC with
            // one child SGTIN.
            server.Answers[PathOf(ServiceTypes.Aggregation, "Content")] = (200,
                "{\"Found\":true,\"AggEvent\":{\"IsAggregation\":true,\"EventDateTimeUtc\":\"2026-12-01T10:00:00Z\"," +
                "\"Parent\":{\"ItemCode\":\"00106141411234567897\",\"ItemTypeId\":3},\"Children\":[{\"ItemCode\":\"010950600013435221ABC123\",\"ItemTypeId\":2}]}}");
            using var realm = NewGate().GetInstance();

            // The Automatic pallet mode makes resolving the SSCC ask the server for its content.
            var result = await engine.ResolveCode("00106141411234567897", ScanModes.Commissioning, Settings(ResolverSettings.PalletResolvingModes.Automatic));

            // The message mentions the child count. The store must then hold one item with exactly
            // one aggregated child.
            Assert.Contains("1", result.Message);
            Assert.Single(realm.All<RItem>().ToList().Single(i => i.AggregatedChildren.Any()).AggregatedChildren);
        }
    }
}
