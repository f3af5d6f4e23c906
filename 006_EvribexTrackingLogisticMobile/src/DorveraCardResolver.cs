/*
 * Resolves a Dorvera card code into a DorveraCardV1 result. The result carries the card's product
 * code and serial number, with an empty GTIN and variant. Blank input, parse failure, or a card
 * without both values yields an unknown item.
 */
using Evribex.Tracking.Logistic.Dorvera;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class DorveraCardResolver : IItemResolver
    {
        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            // Blank or whitespace-only input is rejected before the parser is called.
            if (string.IsNullOrWhiteSpace(code))
            {
                return ResolverResult.UnknownTrackedItem();
            }

            if (!DorveraCard.TryParse(code, out DorveraCard? card))
            {
                return ResolverResult.UnknownTrackedItem();
            }

            // A successful parse must still produce a card that has both a product code and a
            // serial number.
            if (!(card is null) && card.ProductCode != null && card.SerialNumber != null)
            {
                // The raw input is both the original code and the only item code.
                return new ResolverResult(ItemType.DorveraCardV1)
                {
                    ItemTypeName = itemTypeDescriptor.Name,
                    GTIN = string.Empty,
                    OriginalItemCode = code,
                    ItemCodes = new System.Collections.Generic.List<string> { code },
                    ProductCode = card.ProductCode,
                    BarcodeVariant = string.Empty,
                    SerialNumber = card.SerialNumber
                };
            }

            return ResolverResult.UnknownTrackedItem();
        }
    }
}
