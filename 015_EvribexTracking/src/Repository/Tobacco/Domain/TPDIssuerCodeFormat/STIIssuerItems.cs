/*
 * Lists the three code formats of issuer STI for country LT, with Serial as the identifier group
 * and IAC ("KLTT") as the code type group.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat;

static class STIIssuerItems
{
    /// <summary>
    /// Rebuilt, with new compiled Regex objects, on every read.
    /// </summary>
    public static List<TpdIssuerIdCodeDescriptor> All =>
        new()
        {
            new TpdIssuerIdCodeDescriptor
            {
                // Serial and PC use a character class that leaves out "I", "O" and lowercase "l",
                // so a code containing them matches none of these formats. 369 is "5R" + KLTT +
                // ":" + 9 + 5 + 8 digits = 29 characters, 241 omits "5R" and ":" for 26, and the
                // IsHumanReadable 251 is KLTT + serial = 13.
                Country = "LT",
                Issuer = TpdIssuers.STI,

                CodeFormatName = "369_Pack_MR_v2",

                RegexExpression =
                    new Regex(
                        @"^(?<UPUIL>(?<DIR>5R)(?<IAC>KLTT)(?<DQ>:)(?<Serial>[A-HJ-NP-Za-km-z0-9]{9})(?<PC>[A-HJ-NP-Za-km-z0-9]{5})(?<CD>\d{8}))$",
                        RegexOptions.Compiled | RegexOptions.CultureInvariant),

                RegexListOfGroupsForIdentifier = new[] { "Serial", },
                RegexListOfGroupsForCodeType = new[] { "IAC", },

                IsHumanReadable = false
            },


            new TpdIssuerIdCodeDescriptor
            {
                Country = "LT",
                Issuer = TpdIssuers.STI,

                CodeFormatName = "241_TEST_Pack_MR_v1",

                RegexExpression =
                    new Regex(
                        @"^(?<UPUIL>(?<IAC>KLTT)(?<Serial>[A-HJ-NP-Za-km-z0-9]{9})(?<PC>[A-HJ-NP-Za-km-z0-9]{5})(?<CD>\d{8}))$",
                        RegexOptions.Compiled | RegexOptions.CultureInvariant),

                RegexListOfGroupsForIdentifier = new[] { "Serial", },
                RegexListOfGroupsForCodeType = new[] { "IAC", },
            },

            new TpdIssuerIdCodeDescriptor
            {
                Country = "LT",
                Issuer = TpdIssuers.STI,

                CodeFormatName = "251_TEST_Pack_HR_v1",

                RegexExpression =
                    new Regex(
                        @"^(?<UPUIS>(?<IAC>KLTT)(?<Serial>[A-HJ-NP-Za-km-z0-9]{9}))$",
                        RegexOptions.Compiled | RegexOptions.CultureInvariant),

                RegexListOfGroupsForIdentifier = new[] { "Serial", },
                RegexListOfGroupsForCodeType = new[] { "IAC", },

                IsHumanReadable = true
            }
        };
}
