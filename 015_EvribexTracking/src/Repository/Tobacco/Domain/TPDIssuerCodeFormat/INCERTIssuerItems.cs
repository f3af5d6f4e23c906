/*
 * Builds the descriptors for country BE codes that start with QCLUXX and a 12-character serial
 * whose first character is U or u. Machine-readable shapes add a PC of 7 symbols, in most entries
 * followed by 14 digits, and then 8 CD digits, with or without the 5R prefix and colon.
 * Human-readable shapes stop after the serial and set IsHumanReadable. The entries tagged v3 use a
 * narrower symbol set. The v4, v5 and v6 entries also allow -, ( and ; in serial and PC.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    /// <summary>
    /// It has no access modifier, so it is internal to its assembly, and All is its only member.
    /// </summary>
    static class INCERTIssuerItems
    {
        public static List<TpdIssuerIdCodeDescriptor> All =>
            new List<TpdIssuerIdCodeDescriptor>()
            {
                // Dataset MR_Carton (QR code) - Full Predefined
                // 801_Pack_MR
                // Evribex_QR_Filter_v0.1.4_20200704.xlsx
                // TP439555705_Code_Format_Implementation_Guideline_spec_version_3.0_clean_2.0_clean_GMi
                new TpdIssuerIdCodeDescriptor()
                {
                    // Worked lengths: INCERT_801_Pack_MR_v6 is 6+12+7+14+8 = 47 characters, and
                    // INCERT_521_Pack_MR_v6 adds 5R and the colon for 50. INCERT_891_Pack_MR_v6
                    // has no 14-digit run, giving 2+6+1+12+7+8 = 36, and INCERT_901_Pack_MR_5R_v6
                    // is the same without prefix and colon, at 33. The 531 shapes are 18. The
                    // 14-digit run also allows < in INCERT_801_Pack_MR_v6 and > in
                    // INCERT_521_Pack_MR_v6. So every code matching INCERT_801_Pack_MR_5R_v5 or
                    // INCERT_521_Pack_MR_v5 also matches the corresponding v6 entry, and
                    // INCERT_531_Pack_HR_v4 and v5 share one pattern.
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_801_Pack_MR_v6",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>QCLUXX)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{11})(?<PC>[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{7}[0-9<]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_3.0_clean_2.0_clean_GMi
                // 521, "spec": version 3.0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_521_Pack_MR_v6",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>QCLUXX)(?<DQ>:)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{11})(?<PC>[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{7}[0-9>]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_4.0_clean_2.0_clean_GMi
                // 521, "spec": version 4.0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_521_TEST_Pack_MR_v3",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>QCLUXX)(?<DQ>:)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=]{11})(?<PC>[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=]{7}[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_3.0_clean_2.0_clean_GMi
                // 891, "spec": version 3.0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_891_Pack_MR_v6",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>QCLUXX)(?<DQ>:)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{11})(?<PC>[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{7})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_5.0_clean_2.0_clean_GMi
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_521_Pack_MR_v5",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>QCLUXX)(?<DQ>:)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{11})(?<PC>[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{7}[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_4.0_clean_2.0_clean_GMi
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_531_TEST_Pack_HR_v3",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>QCLUXX)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=]{11}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_5.0_clean_2.0_clean_GMi
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_531_Pack_HR_v4",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>QCLUXX)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{11}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_3.0_clean_2.0_clean_GMi
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_531_Pack_HR_v5",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>QCLUXX)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{11}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_4.0_clean_2.0_clean_GMi
                // 801, "spec": version 4.0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_801_Pack_MR_v3",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>QCLUXX)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=]{11})(?<PC>[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=]{7}[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = false
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_5.0_clean_2.0_clean_GMi
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_901_Pack_MR_5R_v6",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>QCLUXX)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{11})(?<PC>[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{7})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = false
                },

                // TP439555705_Code_Format_Implementation_Guideline_spec_version_5.0_clean_2.0_clean_GMi
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "BE",
                    Issuer  = TpdIssuers.INCERT,
                    CodeFormatName = "INCERT_801_Pack_MR_5R_v5",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>QCLUXX)(?<Serial>[Uu]{1}[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{11})(?<PC>[A-HJ-NP-Za-hkmnp-z2-9#>@\?%\*\+\^/=\-\(;]{7}[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = false
                }
            };
    }
}
