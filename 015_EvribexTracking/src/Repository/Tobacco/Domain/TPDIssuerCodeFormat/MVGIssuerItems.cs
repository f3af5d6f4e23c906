/*
 * Builds the code formats for country "AT" under TpdIssuers.MVG. All of them use the fixed IAC
 * "LEAT1" and an 8-character Serial. Three layouts appear twice, as v1 and v2, and each pair
 * differs only in the character class used for Serial and PC. Each read of All returns a newly
 * built list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    internal static class MVGIssuerItems
    {
        public static List<TpdIssuerIdCodeDescriptor> All
        {
            get
            {
                var list = new List<TpdIssuerIdCodeDescriptor>();
                // The v1 class [A-HJ-NP-Za-km-np-z0-9] leaves out I, O, l and o. Format 461 v1 is
                // "25S", then IAC, the Serial, a 6-character PC from that class and an 8-digit CD:
                // 3+5+8+6+8 = 30 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "AT", Issuer = TpdIssuers.MVG, CodeFormatName = "461_Pack_MR_v1", RegexExpression = new Regex(@"^(?<UPUIL>(?<DIS>25S)(?<IAC>LEAT1)(?<Serial>[A-HJ-NP-Za-km-np-z0-9]{8})(?<PC>[A-HJ-NP-Za-km-np-z0-9]{6})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 471 v1 keeps IAC and Serial, at 13 characters, for example "LEAT1" plus 8
                // permitted characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "AT", Issuer = TpdIssuers.MVG, CodeFormatName = "471_Pack_HR_v1", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>LEAT1)(?<Serial>[A-HJ-NP-Za-km-np-z0-9]{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });

                // Format 791 v1 is 461 v1 without "25S", at 27 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "AT", Issuer = TpdIssuers.MVG, CodeFormatName = "791_Pack_MR_CC_v1", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>LEAT1)(?<Serial>[A-HJ-NP-Za-km-np-z0-9]{8})(?<PC>[A-HJ-NP-Za-km-np-z0-9]{6})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });

                // In the v2 class the range m-np-z becomes m-nop-z, which adds lowercase o. Every
                // string that matches 461 v1 also matches 461 v2, while a Serial or PC containing
                // "o" matches only v2.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "AT", Issuer = TpdIssuers.MVG, CodeFormatName = "461_Pack_MR_v2", RegexExpression = new Regex(@"^(?<UPUIL>(?<DIS>25S)(?<IAC>LEAT1)(?<Serial>[A-HJ-NP-Za-km-nop-z0-9]{8})(?<PC>[A-HJ-NP-Za-km-nop-z0-9]{6})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });

                // Format 471 v2 has the same 13-character layout as 471 v1 with the wider class.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "AT", Issuer = TpdIssuers.MVG, CodeFormatName = "471_Pack_HR_v2", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>LEAT1)(?<Serial>[A-HJ-NP-Za-km-nop-z0-9]{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });

                // Format 791 v2 has the same 27-character layout as 791 v1 with the wider class.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "AT", Issuer = TpdIssuers.MVG, CodeFormatName = "791_Pack_MR_CC_v2", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>LEAT1)(?<Serial>[A-HJ-NP-Za-km-nop-z0-9]{8})(?<PC>[A-HJ-NP-Za-km-nop-z0-9]{6})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });

                return list;
            }
        }
    }
}
