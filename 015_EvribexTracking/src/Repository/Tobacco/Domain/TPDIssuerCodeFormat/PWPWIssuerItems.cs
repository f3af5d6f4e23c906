/*
 * Builds the code formats for country "PL" under TpdIssuers.PWPW, with IAC "PWPS" or "KPL1" and a
 * 9-character Serial. Machine-readable layouts add a 4-character PC drawn from letters, digits and
 * printable punctuation, followed by an 8-digit CD. Each read of All returns a newly built list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    internal static class PWPWIssuerItems
    {
        public static List<TpdIssuerIdCodeDescriptor> All
        {
            get
            {
                var list = new List<TpdIssuerIdCodeDescriptor>();
                // The Serial class [A-HJ-NP-Za-km-z0-9] leaves out I, O and l. Format 389 v4 is
                // "5R", then IAC, ":", the Serial, PC and CD: 2+4+1+9+4+8 = 28 characters. In the
                // PC class "" yields one ", while \\ and \] stand for a backslash and "]".
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PL", Issuer = TpdIssuers.PWPW, CodeFormatName = "389_Pack_MR_v4", RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>PWPS|KPL1)(?<DQ>:)(?<Serial>[A-HJ-NP-Za-km-z0-9]{9})(?<PC>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?@\[\\\]\^`\{\|\}~_]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 161 v4 drops "5R" and ":", at 25 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PL", Issuer = TpdIssuers.PWPW, CodeFormatName = "161_Pack_MR_v4", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>PWPS|KPL1)(?<Serial>[A-HJ-NP-Za-km-z0-9]{9})(?<PC>[A-Za-z0-9!""#\$%&''\(\)\*\+,-\./:;<=>\?@\[\\\]\^`\{\|\}~_]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // This TEST v2 pattern spells the quotes as \"" and ' instead of "" and ''. The PC
                // class comes out the same, so it accepts the same strings as 161 v4 under another
                // CodeFormatName.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PL", Issuer = TpdIssuers.PWPW, CodeFormatName = "161_TEST_Pack_MR_v2", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>PWPS|KPL1)(?<Serial>[A-HJ-NP-Za-km-z0-9]{9})(?<PC>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?@\[\\\]\^`\{\|\}~_]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 171 TEST keeps IAC and Serial, at 13 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "PL", Issuer = TpdIssuers.PWPW, CodeFormatName = "171_TEST_Pack_HR_v2", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>PWPS|KPL1)(?<Serial>[A-HJ-NP-Za-km-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });

                return list;
            }
        }
    }
}
