/*
 * Recognises a 12-character code, either written solid or as four groups of three separated by
 * single whitespace characters. The matched text becomes a Supi12 result with every other field
 * empty. Anything else yields an unknown item.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class Supi12Resolver : IItemResolver
    {
        private static readonly Regex supiRegex = new Regex(
            @"^(?<AI21>([abcdefghjklmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ0-9]{12})|([abcdefghjklmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ0-9]{3}[\s]{1}[abcdefghjklmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ0-9]{3}[\s]{1}[abcdefghjklmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ0-9]{3}[\s]{1}[abcdefghjklmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ0-9]{3}))$"
            , RegexOptions.Compiled);

        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            // Matching is done by the private TryParse, which reports failure for null, empty or
            // non-matching input.
            if (!TryParse(code, out string? parsedCode) || parsedCode is null)
            {
                return ResolverResult.UnknownTrackedItem();
            }

            // The matched text becomes both the original and the only item code, so any spaces in
            // the grouped form are kept.
            return new ResolverResult(ItemType.Supi12)
            {
                ItemTypeName = itemTypeDescriptor.Name,
                GTIN = string.Empty,
                OriginalItemCode = parsedCode,
                ItemCodes = new List<string> { parsedCode },
                BarcodeVariant = string.Empty,
                ProductCode = string.Empty,
                BatchIdentification = string.Empty,
                SerialNumber = string.Empty,
                ProductionDate = string.Empty,
            };
        }

        /// <summary>
        /// Returns the AI21 group of the first match. Null or empty input and a failed match all
        /// report false with a null code.
        /// </summary>
        private bool TryParse(string itemCode, out string parsedCode)
        {
            if (string.IsNullOrEmpty(itemCode))
            {
                parsedCode = null;
                return false;
            }
            
            var matches = supiRegex.Matches(itemCode);
            if (matches.Count <= 0)
            {
                parsedCode = null;
                return false;
            }
            var groups = matches[0].Groups;

            // The group is checked for an empty value as a final guard before the code is
            // accepted.
            if (groups["AI21"] != null && !string.IsNullOrEmpty(groups["AI21"].Value))
            {
                parsedCode = groups["AI21"].Value;
                return true;
            }

            parsedCode = null;
            return false;
        }
    }
}
