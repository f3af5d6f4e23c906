/*
 * Resolves a GS1 Digital Link whose key is a GTIN and that carries a serial number. The parsed
 * link's GTIN, lot, serial and optional reference number, variant and production date are copied
 * into a DigitalLink result. Any other input yields an unknown item.
 */
using Evribex.Tracking.Logistic.GS1;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class DigitalLinkResolver : IItemResolver
    {
        /// <summary>
        /// The parse is asked to check field lengths and digital signatures.
        /// </summary>
        private const ParseOptions digitalLinkOptions =
            ParseOptions.CheckLengths
            | ParseOptions.CheckDigitalSignatures;

        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            // Rejects input that fails to parse and links keyed by something other than a GTIN.
            if (
                !Evribex.Tracking.Logistic.GS1.DigitalLink.TryParse(code, out DigitalLink? digitalLink, digitalLinkOptions)
                || !(digitalLink is GtinDigitalLink gtinLink)
            )
                return ResolverResult.UnknownTrackedItem();
            // A serial number is required; a link with a GTIN but no serial is treated as unknown.
            if (gtinLink.Ser == null) return ResolverResult.UnknownTrackedItem();
            // The raw input is kept as both the original and the only item code, and each optional
            // field that is absent becomes an empty string.
            return new ResolverResult(ItemType.DigitalLink)
            {
                ItemTypeName = itemTypeDescriptor.Name,
                GTIN = gtinLink.Gtin,
                OriginalItemCode = code,
                ItemCodes = new System.Collections.Generic.List<string> { code },
                ProductCode = gtinLink.GetValueOrDefault(ApplicationIdentifier.RefNo) ?? string.Empty,
                BarcodeVariant = gtinLink.GetValueOrDefault(ApplicationIdentifier.Variant) ?? string.Empty,
                ProductionDate = gtinLink.GetValueOrDefault(ApplicationIdentifier.ProdDate) ?? string.Empty,
                BatchIdentification = gtinLink.Lot ?? string.Empty,
                SerialNumber = gtinLink.Ser ?? string.Empty,
            };
        }
    }
}
