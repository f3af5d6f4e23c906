/*
 * Builds the list of code formats for country "PT" under TpdIssuers.INCM. Each entry pairs a
 * CodeFormatName with an anchored, compiled regular expression whose named groups split a code
 * into its parts. Every entry names Serial as the identifier group and IAC as the code type group,
 * and IAC is one of "5v", "20" or "3P". Entries flagged IsHumanReadable wrap their match in an
 * outer UPUIS group, and the others use UPUIL. Each read of All builds a new list with new Regex
 * objects, so callers own what they receive.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    internal static class INCMIssuerItems
    {
        /// <summary>
        /// Nothing is cached between calls, so two reads return distinct lists built from the same
        /// literals, and changing one list does not affect the next read.
        /// </summary>
        public static List<TpdIssuerIdCodeDescriptor> All
        {
            get
            {
                var list = new List<TpdIssuerIdCodeDescriptor>();
                // EU_501 is "235", then IAC, a 13-character Serial, a literal "]" as the GS group,
                // "01", a 14-digit PC, "8008" and an 8-digit CD, for 3+2+13+1+2+14+4+8 = 47
                // characters. In the verbatim string each "" becomes one ", and ,-\. is the range
                // from comma to period. The Serial class therefore holds letters, digits and that
                // punctuation set.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EU_501_Pack_MR_v4", RegexExpression = new Regex(@"^(?<UPUIL>(?<AI235>235)(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?_]{13})(?<GS>\])(?<AI01>01)(?<PC>[0-9]{14})(?<AI8008>8008)(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // EU_511 keeps only IAC and a 13-character Serial, so a match is exactly 15
                // characters, for example "20" followed by 13 permitted characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EU_511_Pack_HR_v3", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?_]{13}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });
                // EU_831 drops the "235", "]", "01" and "8008" markers of EU_501 and joins IAC,
                // Serial, PC and CD directly: 2+13+14+8 = 37 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EU_831_Pack_MR_v3", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?_]{13})(?<PC>[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // EX_721 v4_2 follows the EU_501 layout with a 14-character Serial, giving 48
                // characters, so a 47-character EU_501 code cannot match here and the reverse also
                // holds.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EX_721_Pack_MR_v4_2", RegexExpression = new Regex(@"^(?<UPUIL>(?<AI235>235)(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?_]{14})(?<GS>\])(?<AI01>01)(?<PC>[0-9]{14})(?<AI8008>8008)(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // EX_731 is the 14-character-Serial counterpart of EU_511, at 16 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EX_731_Pack_HR_v3", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?_]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });
                // EX_841 is the 14-character-Serial counterpart of EU_831: 2+14+14+8 = 38
                // characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EX_841_Pack_MR_v3", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?_]{14})(?<PC>[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // EX_259 is human-readable yet carries a 14-digit PC after a 14-character Serial,
                // with no CD, for 30 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EX_259_Pack_HR_v4", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?_]{14})(?<PC>[0-9]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });
                // EX_249 has the same layout as EX_259 with a 13-character Serial: 29 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EX_249_Pack_HR_v4", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?_]{13})(?<PC>[0-9]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });
                // EX_721 v4 accepts a Serial of 13 or 14 characters and a GS written either as the
                // literal text "<GS>" or as the single control character \x1D. Lengths therefore
                // run from 47 (13-character Serial with \x1D) to 51 (14-character Serial with
                // "<GS>"). Here \"" yields an escaped quote and a lone ' replaces '', which leaves
                // the Serial class with the same characters as above.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EX_721_Pack_MR_v4", RegexExpression = new Regex(@"^(?<UPUIL>(?<AI235>235)(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13,14})(?<GS>\<GS\>|\x1D)(?<AI01>01)(?<PC>[0-9]{14})(?<AI8008>8008)(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // The v1 entries repeat the patterns of EU_511 v3, EU_831 v3, EX_731 v3 and EX_841
                // v3, spelling only the quote escapes differently. Each v1 pattern therefore
                // accepts the same strings as its later-version twin under a separate
                // CodeFormatName.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EU_511_Pack_HR_v1", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });
                // Same 37-character layout as EU_831 v3.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EU_831_Pack_MR_v1", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13})(?<PC>[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Same 16-character layout as EX_731 v3.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EX_731_Pack_HR_v1", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });
                // Same 38-character layout as EX_841 v3.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PT", Issuer = TpdIssuers.INCM, CodeFormatName = "EX_841_Pack_MR_v1", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>5v|20|3P)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{14})(?<PC>[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Insertion order is kept, so an in-order scan reaches each v3 entry before its v1
                // twin.
                return list;
            }
        }
    }
}
