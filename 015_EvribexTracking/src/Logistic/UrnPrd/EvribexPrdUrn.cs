/*
 * Parses product URNs under a fixed prefix into typed subclasses. The base TryParse checks the
 * prefix, validates and unescapes the remainder, splits it into at most three colon-separated
 * parts and chooses a subclass from the leading parts. The generic subclass's TryParse reuses that
 * result and succeeds only when it is of the requested type. The extensions read GTIN, barcode
 * variant or MSKU through interfaces and return null where the parsed type lacks them.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

#pragma warning disable CS1591

#nullable enable

namespace Evribex.Tracking.Logistic.UrnPrd
{
    /// <summary>
    /// The type parameter is the subclass itself, so TryParse can return the concrete type
    /// directly.
    /// </summary>
    public abstract class EvribexPrdUrn<TPrdURn> : EvribexPrdUrn where TPrdURn : EvribexPrdUrn<TPrdURn>
    {
        public static bool TryParse(string urn, [NotNullWhen(true)] out TPrdURn? parsed)
        {
            if (EvribexPrdUrn.TryParse(urn, out var genericParsed) && genericParsed is TPrdURn casted)
            {
                parsed = casted;
                return true;
            }
            parsed = default;
            return false;
        }
    }

    public abstract class EvribexPrdUrn
    {

        public const string NamespacePrefix = "urn:evribex:id:prd:";

        static readonly Regex regExControlCharacters = new Regex(@"(\.1|\.2|\.3)$", RegexOptions.Compiled);

        protected EvribexPrdUrn() { }

        /// <summary>
        /// Strips one trailing ".1", ".2" or ".3", e.g. "ABC.2" becomes "ABC"; with the default
        /// maxLength of 1, only an empty string skips the regex.
        /// </summary>
        protected static string TruncateDotDigits(string s, int maxLength = 1) =>
            s.Length < maxLength
                ? s
                : regExControlCharacters.Replace(s, "");

        public static bool TryParse(string urn, [NotNullWhen(true)] out EvribexPrdUrn? evribexPrd)
        {
            evribexPrd = null;

            // The prefix match is ordinal, so it is case-sensitive.
            if (!urn.StartsWith(NamespacePrefix, StringComparison.Ordinal))
                return false;

            var nss = urn.Substring(NamespacePrefix.Length);
            if (!NamespaceSpecificString.IsValid(nss))
                return false;

            // Unescaping happens before splitting, so escaped colons also act as separators.
            nss = NamespaceSpecificString.Unescape(nss);

            // The limit of three keeps any further colons inside the third part.
            var ss = nss.Split(new[] { ':' }, 3);
            if (ss.Length < 2)
                return false;

            (var specificType, var subSpecificType) = ss.Length switch
            {
                3 => ss[2].Split(new[] { '.' }, 2) is { Length: 2 } x ? (x[0], x[1]) : (ss[1], null),
                _ => (ss[1], null)
            };

            // The first two parts select the type. "gtin:msku:123.ABC" gives GTIN "123" with MSKU
            // "ABC"; "gtin:bv:123.AB" needs a two-character variant; "gtin:X" gives a plain GTIN.
            // For msku, the remaining parts are rejoined, so "msku:a:b" gives "a:b".
            // "tobacco:jalvevo:favp:X" gives "X", and the length test keeps that name non-empty.
            evribexPrd = (ss[0], ss[1]) switch
            {
                ("gtin", "msku") when subSpecificType != null => new EvribexPrdGtinMSkuUrn(specificType, subSpecificType),
                ("gtin", "bv") when subSpecificType != null && subSpecificType.Length == 2 => new EvribexPrdGtinBvUrn(specificType, subSpecificType),
                ("gtin", _) when ss is { Length: 2 } => new EvribexPrdGtinUrn(ss[1]),
                ("msku", _) when ss.Length >= 2 => new EvribexPrdMSkuUrn(String.Join(":", ss.Skip(1))),
                ("mskup", _) when ss.Length == 2 => new EvribexPrdCustomMSkuUrn(ss[0], ss[1]),
                ("tobacco", "jalvevo") when ss.Length == 3 && ss[2] is string name && name.Length > 5 && name.StartsWith("favp:") => new EvribexPrdCustomMSkuUrn("tobacco:jalvevo:favp", name.Substring(5)),
                ("ukn", _) when ss.Length == 2 => new EvribexPrdCustomMSkuUrn(ss[0], ss[1]),
                ("lpg", _) when ss.Length == 2 => new EvribexPrdCustomMSkuUrn(ss[0], ss[1]),
                _ => default(EvribexPrdUrn)
            };

            // When no case matches, the result is null and parsing reports failure.
            return evribexPrd != null;
        }
    }

    public static class EvribexPrdUrnExtensions
    {

        public static string? GetGtin(this EvribexPrdUrn prdUrn) =>
            (prdUrn as IGtinUrn)?.Gtin;

        public static string? GetBarcodeVariant(this EvribexPrdUrn prdUrn) =>
            (prdUrn as IGtinBvUrn)?.BarcodeVariant;

        public static string? GetMSku(this EvribexPrdUrn prdUrn) =>
            (prdUrn as IMSkuUrn)?.MSku;

        /// <summary>
        /// Each field is null when the URN's type does not carry that value.
        /// </summary>
        public static EvribexPrdData GetPrdData(this EvribexPrdUrn prdUrn) =>
            new()
            {
                Gtin = prdUrn.GetGtin(),
                BarcodeVariant = prdUrn.GetBarcodeVariant(),
                MSku = prdUrn.GetMSku()
            };
    }
}
