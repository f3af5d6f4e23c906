/*
 * Resolves an SSCC through the helper parser into a GSCode result. It keeps only the parsed code
 * and its application identifier, with the other fields empty.
 */
using System.Collections.Generic;
using Evribex.Tracking.Logistic.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class SsccResolver : IItemResolver
    {
        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            // Failure or a null parse result yields an unknown item.
            if (!Sscc.TryParse(code, out Sscc? palletResult) || palletResult is null)
            {
                return ResolverResult.UnknownTrackedItem();
            }

            // The parsed code, not the raw input, becomes both the original and the only item
            // code.
            return new ResolverResult(ItemType.GSCode)
            {
                ItemTypeName = itemTypeDescriptor.Name,
                GTIN = string.Empty,
                OriginalItemCode = palletResult.Code,
                ItemCodes = new List<string> { palletResult.Code },
                BarcodeVariant = string.Empty,
                ProductCode = string.Empty,
                BatchIdentification = string.Empty,
                SerialNumber = string.Empty,
                ProductionDate = string.Empty,
                ApplicationIdentifier = palletResult.ApplicationIdentifier
            };
        }
    }
}
