/*
 * Builds the code-format descriptors for country UK codes that use the QCGDLR prefix. Each entry
 * is an anchored regex plus the names of the groups that hold the identifier (Serial) and the code
 * type (IAC). The machine-readable shapes differ only in whether the 5R prefix and colon come
 * first. The human-readable shape stops after the serial and sets IsHumanReadable.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat
{
    /// <summary>
    /// It has no access modifier, so it is internal to its assembly and holds no state beyond All.
    /// </summary>
    static class DLRIssuerItems
    {
        /// <summary>
        /// This property is expression-bodied, so every read builds a new list and new compiled
        /// Regex objects. Changes a caller makes to one returned list are not seen by the next
        /// read.
        /// </summary>
        public static List<TpdIssuerIdCodeDescriptor> All =>
            new List<TpdIssuerIdCodeDescriptor>()
            {   
                // TPD_Annex_II_572_Code_Format_Implementation_Guideline_version_1_5
                new TpdIssuerIdCodeDescriptor()
                {
                    // Serial and PC use a class without B, I, O and lowercase l, so a code
                    // containing any of them fails. Worked lengths: 281 is 2+6+1+9+5+8 = 31
                    // characters, 781 is 6+9+5+8 = 28, and 291 is 6+9 = 15. An empty string
                    // matches no entry.
                    Country = "UK",
                    Issuer  = TpdIssuers.DLR,
                    CodeFormatName = "281_Pack_MR_v2",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<DIR>5R)(?<IAC>QCGDLR)(?<DQ>:)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{9})(?<PC>[AC-HJ-NP-Za-km-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                },
                // TPD_Annex_II_572_Code_Format_Implementation_Guideline_Version_2_10
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "UK",
                    Issuer  = TpdIssuers.DLR,
                    CodeFormatName = "291_Pack_HR_v2",
                    RegexExpression = new Regex(@"^(?<UPUIS>(?<IAC>QCGDLR)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" },
                    IsHumanReadable = true
                },
                // TPD_Annex_II_572_Code_Format_Implementation_Guideline_version_1_5
                new TpdIssuerIdCodeDescriptor()
                {
                    Country = "UK",
                    Issuer  = TpdIssuers.DLR,
                    CodeFormatName = "781_Pack_MR_v2",
                    RegexExpression = new Regex(@"^(?<UPUIL>(?<IAC>QCGDLR)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{9})(?<PC>[AC-HJ-NP-Za-km-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
                    RegexListOfGroupsForIdentifier = new string[] { "Serial" },
                    RegexListOfGroupsForCodeType = new string[] { "IAC" }
                }
            };
    }
}
