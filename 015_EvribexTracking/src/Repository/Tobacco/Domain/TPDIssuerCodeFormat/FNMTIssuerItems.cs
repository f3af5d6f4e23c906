/*
 * Builds the format descriptors for country ES codes that start with 1E. Each descriptor pairs an
 * anchored regex with the group names that hold the identifier (Serial) and the code type (IAC).
 * Machine-readable shapes (group UPUIL) take a 13- or 14-character serial, a 14-digit PC and an
 * 8-digit CD, and some of them also carry the literals 235, 01 and 8008 around a separator.
 * Human-readable shapes (group UPUIS) stop after the serial or after PC, and every one of them
 * sets IsHumanReadable. Several pairs carry the same pattern and differ only in CodeFormatName:
 * EU_571 v3 and v1, EU_811 v3 and v1, EU_751 v3 and v1, and EU_821 v3 and v1. One input therefore
 * matches both entries of such a pair.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    /// <summary>
    /// It has no access modifier, so it is internal to its assembly, and it keeps no state beyond
    /// the All property.
    /// </summary>
    static class FNMTIssuerItems
    {
        /// <summary>
        /// This property is expression-bodied, so each read reruns the whole initializer and
        /// compiles fresh Regex objects. In the serial class, a doubled quote in a verbatim string
        /// and the form \" both add one double quote. The sequence ,-\. is a range from comma to
        /// full stop, so it admits the hyphen as well. The class allows letters, digits and ! " # $
        /// % &amp; ' ( ) * + , - . / : ; &lt; = &gt; ? _, and no whitespace. EU_269_Pack_HR_v4
        /// alone also admits ^, which is literal there because it is not first in its class. So a
        /// serial containing ^ matches that entry but not EU_269_Pack_HR_v4_2.
        /// </summary>
        public static List<TpdIssuerIdCodeDescriptor> All =>
            new List<TpdIssuerIdCodeDescriptor>()
            {
                // TPD_Annex_II_571_Code_Format_Implementation_Guideline_version_4_0
                new TpdIssuerIdCodeDescriptor()
                {
                    // The GS group differs by entry. EU_561_Pack_MR_v4 and EU_741_Pack_MR_v4_2
                    // need a literal ] there. EU_741_Pack_MR_v4 instead takes the four characters
                    // <GS> or the single character 0x1D, so a code with ] fails it. That entry's
                    // serial takes 13 or 14 characters; a fixed separator follows it, so the
                    // greedy count cannot eat into PC. Worked lengths: EU_561 is 3+2+13+1+2+14+4+8
                    // = 47 characters, EU_821 is 2+14+14+4+8 = 42, EU_811 is 2+13+14+8 = 37, and
                    // EU_571 is 2+13 = 15. $ also matches before one final newline, so a trailing
                    // \n still matches and stays out of every group.
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_561_Pack_MR_v4",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<AI235>235)(?<IAC>1E)(?<Serial>[A-Za-z0-9!""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13})(?<GS>\])(?<AI01>01)(?<PC>[0-9]{14})(?<AI8008>8008)(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TPD_Annex_II_571_Code_Format_Implementation_Guideline_version_3_0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_571_Pack_HR_v3",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>1E)(?<Serial>[A-Za-z0-9!""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // TPD_Annex_II_571_Code_Format_Implementation_Guideline_version_3_0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_811_Pack_MR_v3",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>1E)(?<Serial>[A-Za-z0-9!""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13})(?<PC>[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TPD_Annex_II_571_Code_Format_Implementation_Guideline_version_3_0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_751_Pack_HR_v3",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>1E)(?<Serial>[A-Za-z0-9!""#\$%&'\(\)\*\+,-\./:;<=>\?_]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // TPD_Annex_II_571_Code_Format_Implementation_Guideline_version_4_2
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_269_Pack_HR_v4_2",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>1E)(?<Serial>[A-Za-z0-9!""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13})(?<PC>[0-9]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // TPD_Annex_II_571_Code_Format_Implementation_Guideline_version_4_2
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_741_Pack_MR_v4_2",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<AI235>235)(?<IAC>1E)(?<Serial>[A-Za-z0-9!""#\$%&'\(\)\*\+,-\./:;<=>\?_]{14})(?<GS>\])(?<AI01>01)(?<PC>[0-9]{14})(?<AI8008>8008)(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TPD_Annex_II_571_Code_Format_Implementation_Guideline_version_3_0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_821_Pack_MR_v3",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>1E)(?<Serial>[A-Za-z0-9!""#\$%&'\(\)\*\+,-\./:;<=>\?_]{14})(?<PC>[0-9]{14})(?<AI8008>8008)(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // TPD_Annex_II_571_Code_Format_Implementation_Guideline_ws_version_3_0
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_279_Pack_HR_v4",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>1E)(?<Serial>[A-Za-z0-9!""#\$%&'\(\)\*\+,-\./:;<=>\?_]{14})(?<PC>[0-9]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                new TpdIssuerIdCodeDescriptor()
                {    
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_269_Pack_HR_v4",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>1E)(?<Serial>[A-Za-z0-9!^""#\$%&+'\(\)\*\+,-\./:;<=>\?_]{13})(?<PC>[0-9]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // Dataset MR_EU (QR code) - Full Predefined 
                new TpdIssuerIdCodeDescriptor()
                {    
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_741_Pack_MR_v4",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<AI235>235)(?<IAC>1E)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13,14})(?<GS>\<GS\>|\x1D)(?<AI01>01)(?<PC>[0-9]{14})(?<AI8008>8008)(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // Dataset HRR_EU (text block) - Partial Predefined 
                new TpdIssuerIdCodeDescriptor()
                {    
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_571_Pack_HR_v1",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>1E)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // Dataset MR_EU (QR code) - Full Predefined 
                new TpdIssuerIdCodeDescriptor()
                {    
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_811_Pack_MR_v1",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>1E)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{13})(?<PC>[0-9]{14})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },

                // Dataset HRR_EU (text block) - Partial Predefined 
                new TpdIssuerIdCodeDescriptor()
                {    
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_751_Pack_HR_v1",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>1E)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{14}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },

                // Dataset MR_EU (QR code) - Full Predefined 
                new TpdIssuerIdCodeDescriptor()
                {    
                    Country = "ES",
                    Issuer  = TpdIssuers.FNMT,
                    CodeFormatName = "EU_821_Pack_MR_v1",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>1E)(?<Serial>[A-Za-z0-9!\""#\$%&'\(\)\*\+,-\./:;<=>\?_]{14})(?<PC>[0-9]{14})(?<AI8008>8008)(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },
            };
    }
}
