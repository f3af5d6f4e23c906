/*
 * Builds the code formats for country "FR" under TpdIssuers.ING: two machine-readable layouts and
 * one human-readable layout. All three use the IAC alternatives "F2LPK" or "KPL2F" and a
 * 9-character alphanumeric Serial. Each read of All returns a newly built list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    internal static class INGIssuerItems
    {
        public static List<TpdIssuerIdCodeDescriptor> All
        {
            get
            {
                var list = new List<TpdIssuerIdCodeDescriptor>();
                // Format 199 is "5R", then IAC, a ":" separator, the Serial, a 4-character PC and
                // an 8-digit CD: 2+5+1+9+4+8 = 29 characters. IsHumanReadable is set to false
                // explicitly.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "FR", Issuer = TpdIssuers.ING, CodeFormatName = "199_Pack_MR_v1", RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>F2LPK|KPL2F)(?<DQ>:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = false });
                // Format 481 is 199 without the "5R" and ":" markers, at 26 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "FR", Issuer = TpdIssuers.ING, CodeFormatName = "481_Pack_MR_v1", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>F2LPK|KPL2F)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 491 keeps only IAC and Serial, at 14 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "FR", Issuer = TpdIssuers.ING, CodeFormatName = "491_Pack_HR_v1", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>F2LPK|KPL2F)(?<Serial>[A-Za-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });
                return list;
            }
        }
    }
}
