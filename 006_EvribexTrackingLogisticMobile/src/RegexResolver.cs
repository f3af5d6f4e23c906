/*
 * Resolves a code by matching it against the descriptor's regular expression after an optional
 * length check. Named groups in the first match supply GTIN, product code, variant, production
 * date, batch and serial. Subclasses call this Resolve and then relabel the item type.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class RegexResolver : IItemResolver
    {
        /// <summary>
        /// LocalCodeLengths is a semicolon-separated list of allowed lengths, and null allows any
        /// length. Example: "18;20" accepts a 20-character code and rejects a 19-character one.
        /// Entries that are not integers never match.
        /// </summary>
        public static bool IsCodeLengthValid(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            return itemTypeDescriptor.LocalCodeLengths == null || itemTypeDescriptor.LocalCodeLengths
                        .Split(new[] { ';' })
                        .Any(c => int.TryParse(c, out int codeLength) && codeLength == code.Length);
        }

        public virtual ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            if (!IsCodeLengthValid(itemTypeDescriptor, code))
            {
                return ResolverResult.UnknownTrackedItem();
            }

            // parse the barcode and take of the first hit of the regex match
            var matches = Regex.Matches(code, itemTypeDescriptor.RegularExpression);
            // Only the first match is used; no match means an unknown item.
            if (matches.Count > 0)
            {
                var groups = matches[0].Groups;
                // A group the pattern lacks, or one that did not take part in the match, gives an
                // empty value, so the pattern only needs the groups it cares about.
                return new ResolverResult(ItemType.Gtin1DTrackedItem)
                {
                    ItemTypeName = itemTypeDescriptor.Name,
                    GTIN = groups["AI01"]?.Value ?? string.Empty,
                    OriginalItemCode = code,
                    ItemCodes = new System.Collections.Generic.List<string> { code },
                    ProductCode = groups["AI240"]?.Value ?? string.Empty,
                    BarcodeVariant = groups["AI20"]?.Value ?? string.Empty,
                    ProductionDate = groups["AI11"]?.Value ?? string.Empty,
                    BatchIdentification = groups["AI10"]?.Value ?? string.Empty,
                    SerialNumber = groups["AI21"]?.Value ?? string.Empty,
                };
            }

            return ResolverResult.UnknownTrackedItem();
        }
    }
}
