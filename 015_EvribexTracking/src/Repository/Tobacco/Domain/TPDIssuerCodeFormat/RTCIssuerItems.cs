/*
 * Builds the code formats for country "LV" under TpdIssuers.RTC. The IAC L[EV]RTC accepts exactly
 * "LERTC" or "LVRTC", and the Serial is 7 alphanumerics. Machine-readable forms add a 6-character
 * PC and an 8-digit CD. Each read of All returns a newly built list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    internal static class RTCIssuerItems
    {
        public static List<TpdIssuerIdCodeDescriptor> All
        {
            get
            {
                var list = new List<TpdIssuerIdCodeDescriptor>();
                // Format 359 v2 is "5R", then IAC, ":", the Serial, PC and CD: 2+5+1+7+6+8 = 29
                // characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "LV", Issuer = TpdIssuers.RTC, CodeFormatName = "359_Pack_MR_v2", RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>L[EV]RTC)(?<DQ>:)(?<Serial>[A-Za-z0-9]{7})(?<PC>[A-Za-z0-9]{6})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 421 TEST drops "5R" and ":", at 26 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "LV", Issuer = TpdIssuers.RTC, CodeFormatName = "421_TEST_Pack_MR_v1", RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>L[EV]RTC)(?<Serial>[A-Za-z0-9]{7})(?<PC>[A-Za-z0-9]{6})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" } });
                // Format 431 TEST keeps IAC and Serial, at 12 characters.
                list.Add(new TpdIssuerIdCodeDescriptor { Country = "LV", Issuer = TpdIssuers.RTC, CodeFormatName = "431_TEST_Pack_HR_v1", RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>L[EV]RTC)(?<Serial>[A-Za-z0-9]{7}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant), RegexListOfGroupsForIdentifier = new string[] { "Serial" }, RegexListOfGroupsForCodeType = new string[] { "IAC" }, IsHumanReadable = true });

                return list;
            }
        }
    }
}
