/*
 * Turns item codes of several known item types into one minimal serialized form, mostly "01" +
 * GTIN + "21" + serial. FromItemType picks a converter by the type name. Each converter parses its
 * input with the GS1 lax parser, checks the fields it needs, and throws ArgumentException when
 * they do not fit. The StringExtensions helpers supply the digit and alphanumeric checks that the
 * master-case converters rely on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using Evribex.Tracking.Logistic.GS1;

namespace Evribex.Tracking.Logistic
{
    internal static class StringExtensions
    {
	    /// <summary>
	    /// Both patterns need at least one character, so an empty string fails; in .NET, \d also
	    /// matches non-ASCII Unicode digits.
	    /// </summary>
	    private static readonly Regex digitsRegex = new Regex(@"^\d+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
	    private static readonly Regex alphaNumRegex = new Regex(@"^[\da-zA-Z]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

	    public static bool IsAllDigits([NotNullWhen(true)] this string? str)
		    => str is not null && digitsRegex.IsMatch(str);

	    public static bool IsAllAlphaNum([NotNullWhen(true)] this string? str)
		    => str is not null && alphaNumRegex.IsMatch(str);
    }

    public static class MinimalSerializedCode
    {
        public enum KnownItemTypes
        {
            SGTINItems = 0x2,
            JALVEVOMasterCase = 0xb,
            DigitalLinkSgtin = 0x13,
            Supi12 = 0x17,
            TpxGtin = 0x19,
            SolvatiaOldMasterCase = 0x1a
        }

        public static string? FromItemType(this string? itemCode, string? itemType)
        {
            // Enum.TryParse is case-sensitive here and takes a name or a number, so "SGTINItems"
            // and "2" both select SGTIN; null or unknown text returns null, while an undefined
            // number such as "5" parses and reaches the throwing default arm.
            if (!Enum.TryParse<KnownItemTypes>(itemType, out var parsedItemType))
                return null;

            // Supi12 codes pass through unchanged, null included.
            return parsedItemType switch
            {
                KnownItemTypes.SGTINItems => FromSgtin(itemCode),
                KnownItemTypes.JALVEVOMasterCase => FromJalvevoMasterCase(itemCode),
                KnownItemTypes.SolvatiaOldMasterCase => FromSolvatiaOldMasterCase(itemCode),
                KnownItemTypes.DigitalLinkSgtin => FromDigitalLink(itemCode),
                KnownItemTypes.Supi12 => itemCode,
                KnownItemTypes.TpxGtin => FromTpxGtin(itemCode),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public static string FromTpxGtin(string? tpxGtin)
        {
	        // Output is "01" + GTIN + "235" + TPX code, not the "21" serial form; a failed parse
	        // throws.
	        if (!ElementString.TryParse(tpxGtin, out ElementString elementString,
		            GS1.ParseOptions.BriveriaLax) ||
	            elementString is not {} statusKey)
		        throw new ArgumentException("Not a sgtin TpxGtin: " + tpxGtin);

	        return $"01{statusKey.GetValue(GS1.ApplicationIdentifier.Gtin)}235{statusKey.GetValue(GS1.ApplicationIdentifier.TpxCode)}";
        }
        public static string FromDigitalLink(string? digitalLink)
        {
	        if (!DigitalLink.TryParse(digitalLink, out DigitalLink dl, GS1.ParseOptions.BriveriaLax) ||
	            dl is not GS1.SGtinDigitalLink sgtin)
		        throw new ArgumentException("Not a sgtin DigitalLink: " + digitalLink);

	        // The cast selects the IGS1SGtin overload of ToMinimalSerializedCode.
	        return ToMinimalSerializedCode((IGS1SGtin)sgtin);
        }

        /// <summary>
        /// Gtin G and serial S give "01G21S", the same layout as the IGS1SGtin overload.
        /// </summary>
        public static string ToMinimalSerializedCode(this SGtinElementString sgtin)
	        => $"01{sgtin.Gtin}21{sgtin.Ser}";

        public static string FromSgtin(string? elementString)
        {
	        if (!ElementString.TryParse(elementString, out var element, GS1.ParseOptions.BriveriaLax) ||
	            element is not SGtinElementString sgtin)
		        throw new ArgumentException("Not a sgtin ElementString: " + elementString);

            return ToMinimalSerializedCode(sgtin);
        }

        public static string ToMinimalSerializedCode(this IGS1SGtin sgtin)
	        => $"01{sgtin.Gtin}21{sgtin.Ser}";

        public static string FromJalvevoMasterCase(string? jalvevoMasterCase)
        {
	        // Each empty branch marks a failed check and falls through to the throw. Only when the
	        // GTIN, a 2-digit variant, a valid yyMMdd date and a 10-character batch (4
	        // alphanumerics then 6 digits) all pass does the result become
	        // 01{gtin}21{variant}{date}{batch}, an 18-character serial after 21.
	        if (!ElementString.TryParse(jalvevoMasterCase, out var element, GS1.ParseOptions.BriveriaLax)) { }
            else if (!(element.GetValueOrDefault(GS1.ApplicationIdentifier.Gtin) is { Length: > 0 } gtin)) { }
            else if (!(element.GetValueOrDefault(GS1.ApplicationIdentifier.Variant) is { Length: 2 } variant && variant.IsAllDigits())) { }
            else if (!(element.GetValueOrDefault(GS1.ApplicationIdentifier.ProdDate) is { Length: 6 } prodDate &&
                       DateTime.TryParseExact(prodDate, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))) { }
            else if (!(element.GetValueOrDefault(GS1.ApplicationIdentifier.Lot) is { Length: 10 } batch &&
                       batch.Substring(0, 4).IsAllAlphaNum() && batch.Substring(4).IsAllDigits())) { }
            else
            {
	            return $"01{gtin}21{variant}{prodDate}{batch}";
            }

	        throw new ArgumentException("Not a JalvevoMasterCase: " + jalvevoMasterCase);
        }

        public static string FromSolvatiaOldMasterCase(string? solvatiaOldMasterCase)
        {
	        // Same fall-through chain: Lot must be 8 digits, Ser 6 digits and AdditionalProductId
	        // 8 digits, and the last is checked but not placed in the result. Lot 12345678 and Ser
	        // 000123 give 01{gtin}211234567821000123.
	        if (!ElementString.TryParse(solvatiaOldMasterCase, out ElementString element, GS1.ParseOptions.BriveriaLax)) { }
	        else if (!(element.GetValueOrDefault(GS1.ApplicationIdentifier.Gtin) is { Length: > 0 } gtin)) { }
	        else if (!(element.GetValueOrDefault(GS1.ApplicationIdentifier.Lot) is { Length: 8 } batch && batch.IsAllDigits())) { }
	        else if (!(element.GetValueOrDefault(GS1.ApplicationIdentifier.Ser) is { Length: 6 } serNumbers && serNumbers.IsAllDigits())) { }
	        else if (!(element.GetValueOrDefault(GS1.ApplicationIdentifier.AdditionalProductId) is { Length: 8 } serProdNumbers && serProdNumbers.IsAllDigits())) { }
	        else
	        {
		        return $"01{gtin}21{batch}21{serNumbers}";
	        }

	        throw new ArgumentException("Not a SolvatiaOldMasterCase: " + solvatiaOldMasterCase);
        }
    }
}
