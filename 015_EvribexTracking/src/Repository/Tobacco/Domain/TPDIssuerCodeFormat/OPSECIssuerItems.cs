/*
 * Builds the code formats for country "MT" under TpdIssuers.OPSEC. All of them use IAC "WAA0" and
 * an 11-character Serial. The v2 and v3 entries require the Serial to start with "x" or "M", while
 * the v1 entries take any 11 alphanumerics. Each read of All returns a newly built list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    internal static class OPSECIssuerItems
    {
        public static List<TpdIssuerIdCodeDescriptor> All
        {
            get
            {
                var list = new List<TpdIssuerIdCodeDescriptor>();
                // Format 379 v3 is "5R", then "WAA0", ":", the Serial, a 7-character PC and an
                // 8-digit CD: 2+4+1+11+7+8 = 33 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "MT", Issuer = TpdIssuers.OPSEC, CodeFormatName = "379_Pack_MR_v3", RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>WAA0)(?<DQ>:)(?<Serial>[xM][A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{7})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 581 v2 drops "5R" and ":": 4+11+7+8 = 30 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "MT", Issuer = TpdIssuers.OPSEC, CodeFormatName = "581_Pack_MR_v2", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>WAA0)(?<Serial>[xM][A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{7})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 591 v2 is IAC plus Serial, at 15 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "MT", Issuer = TpdIssuers.OPSEC, CodeFormatName = "591_Pack_HR_v2", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>WAA0)(?<Serial>[xM][A-Za-z0-9]{10}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });
                // Format 581 v1 has the same 30-character layout with an unrestricted first Serial
                // character. Any 581 v2 match, such as one whose Serial starts with "M", also
                // matches 581 v1, while a Serial starting with "a" matches only v1.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "MT", Issuer = TpdIssuers.OPSEC, CodeFormatName = "581_Pack_MR_v1", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>WAA0)(?<Serial>[A-Za-z0-9]{11})(?<PC>[A-Za-z0-9]{7})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 591 v1 relates to 591 v2 in the same way, over 15 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "MT", Issuer = TpdIssuers.OPSEC, CodeFormatName = "591_Pack_HR_v1", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>WAA0)(?<Serial>[A-Za-z0-9]{11}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });

                return list;
            }
        }
    }
}
