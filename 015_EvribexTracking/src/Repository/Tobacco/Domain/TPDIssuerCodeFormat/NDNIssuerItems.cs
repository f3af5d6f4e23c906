/*
 * Builds the code formats for country "HU" under TpdIssuers.NDN. The IAC is either "LEHU1" or
 * "TSTHU", and the Serial is 9 alphanumeric characters. Machine-readable forms add a 4-character
 * alphanumeric PC and an 8-digit CD. Each read of All returns a newly built list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    internal static class NDNIssuerItems
    {
        public static List<TpdIssuerIdCodeDescriptor> All
        {
            get
            {
                var list = new List<TpdIssuerIdCodeDescriptor>();
                // Format 349 v4 is "5R", then IAC, Serial, PC and CD with no separator: 2+5+9+4+8
                // = 28 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "HU", Issuer = TpdIssuers.NDN, CodeFormatName = "349_Pack_MR_v4", RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>LEHU1|TSTHU)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = false });
                // Format 209 v2 is 349 v4 with a ":" after the IAC, making 29 characters. The
                // colon lies outside the alphanumeric classes, so a string matches at most one of
                // these two entries.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "HU", Issuer = TpdIssuers.NDN, CodeFormatName = "209_Pack_MR_v2", RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>LEHU1|TSTHU)(?<DQ>:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = false });
                // Format 641 drops "5R", at 26 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "HU", Issuer = TpdIssuers.NDN, CodeFormatName = "641_Pack_MR_v2", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>LEHU1|TSTHU)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 651 is the human-readable form with IAC and Serial only, at 14
                // characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "HU", Issuer = TpdIssuers.NDN, CodeFormatName = "651_Pack_HR_v2", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>LEHU1|TSTHU)(?<Serial>[A-Za-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });

                return list;
            }
        }
    }
}
