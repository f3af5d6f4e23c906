/*
 * Builds the format descriptors for country GR codes that carry the LEGR1 prefix. The 541 shape
 * with 5R and colon is 2+5+1+9+5+8 = 30 characters, the 851 shape without them is 27, and the
 * human-readable 551 shape is LEGR1 plus the serial, 14 characters. Serial and PC accept any ASCII
 * letter or digit.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    static class GSISIssuerItems
    {
        /// <summary>
        /// A new list and new compiled Regex objects are created on every read. GSIS_541_Pack_MR_v2
        /// and GSIS_541_Pack_MR_v1 have identical patterns, so any code that matches one matches
        /// the other, and only CodeFormatName and list position tell them apart.
        /// </summary>
        public static List<TpdIssuerIdCodeDescriptor> All =>
            new List<TpdIssuerIdCodeDescriptor>()
            {
                // Evribex_TPD_Filter for LEGR40003118_POST_REPACK/22/10695/22C/46011717_140521_094236
                // 541
                new TpdIssuerIdCodeDescriptor()
                {
                    // Every entry names Serial as the identifier group and IAC as the code-type
                    // group. These are stored as strings, so renaming a group in a pattern without
                    // changing these lists breaks the link.
                    Country = "GR",
                    Issuer  = TpdIssuers.GSIS,
                    CodeFormatName = "GSIS_541_Pack_MR_v2",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>LEGR1)(?<DQ>:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TPD_Annex_II_725_Code_Format_Implementation_Guideline_version_1_4.pdf
                // 541
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "GR",
                    Issuer  = TpdIssuers.GSIS,
                    CodeFormatName = "GSIS_541_Pack_MR_v1",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>LEGR1)(?<DQ>:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // Evribex_TPD_Filter for LEGR40003118_POST_REPACK/22/10695/22C/46011717_140521_094236
                // HRR_EU (text block)
                // 551 (only Serial)
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "GR",
                    Issuer  = TpdIssuers.GSIS,
                    CodeFormatName = "GSIS_551_Pack_HR_v2",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>LEGR1)(?<Serial>[A-Za-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // Evribex_TPD_Filter for LEGR40003118_POST_REPACK/22/10695/22C/46011717_140521_094236
                // MR_EU (QR code)
                // Like 541 but without DIR and DQ =>  5R LEGR1: >
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "GR",
                    Issuer  = TpdIssuers.GSIS,
                    CodeFormatName = "GSIS_851_Pack_MR_v2",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>LEGR1)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },
            };
    }
}
