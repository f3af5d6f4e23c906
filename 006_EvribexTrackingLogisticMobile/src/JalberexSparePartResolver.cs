/*
 * Resolves a Jalberex spare part code. It first applies the descriptor's allowed code lengths,
 * then parses the code. The result holds the parsed code, product code and unit type level, with
 * the other fields empty.
 */
using System.Collections.Generic;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Jalberex;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class JalberexSparePartResolver : IItemResolver
    {
        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            // Reuses the regex resolver's length rule, so a descriptor without lengths accepts any
            // length.
            if (!RegexResolver.IsCodeLengthValid(itemTypeDescriptor, code))
            {
                return ResolverResult.UnknownTrackedItem();
            }

            // Parse failure, a null result or a part without a code all give an unknown item.
            if (!JalberexSparePart.TryParse(code, out JalberexSparePart? result) || result == null || result.Code == null)
            {
                return ResolverResult.UnknownTrackedItem();
            }

            // The stored code is the parser's code rather than the raw input, and a missing
            // product code becomes "Unknown".
            return new ResolverResult(ItemType.JalberexSparePart)
            {
                ItemTypeName = itemTypeDescriptor.Name,
                GTIN = string.Empty,
                OriginalItemCode = result.Code,
                ItemCodes = new List<string>() { result.Code },
                BarcodeVariant = string.Empty,
                ProductCode = result.ProductCode ?? "Unknown",
                BatchIdentification = string.Empty,
                SerialNumber = string.Empty,
                ProductionDate = string.Empty,
                UnitType = result.UnitTypeLevel
            };
        }
    }
}
