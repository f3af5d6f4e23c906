/*
 * Builds two test descriptors with country NA. One is a 24-character machine-readable code (INX, a
 * 9-character serial, a 4-character PC and 8 digits). The other is a 12-character human-readable
 * code, INX plus the serial.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    static class IDKITIssuerItems
    {
        /// <summary>
        /// Every read of All creates a new list and new compiled Regex objects.
        /// </summary>
        public static List<TpdIssuerIdCodeDescriptor> All =>
            new List<TpdIssuerIdCodeDescriptor>()
            {
                // TPD_Annex_II_907_Code_Format_Implementation_Guideline_version__1_3__0_OCT_19.pdf
                // TEST
                new TpdIssuerIdCodeDescriptor()
                {
                    // PC here is four characters, so a code with a five-character PC is longer
                    // than 24 and fails to match.
                    Country = "NA",
                    Issuer  = TpdIssuers.IDKIT,
                    CodeFormatName = "021_TEST_Pack_MR_v2",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>INX)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{4})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },
                
                // TPD_Annex_II_907_Code_Format_Implementation_Guideline_version__1_3__0_OCT_19.pdf
                // TEST (031)
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "NA",
                    Issuer  = TpdIssuers.IDKIT,
                    CodeFormatName = "031_TEST_Pack_HR_v2",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>INX)(?<Serial>[A-Za-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },
            };
    }
}
