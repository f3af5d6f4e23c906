/*
 * Lists the three code formats of issuer STC for country CZ; each anchored regex exposes Serial as
 * the identifier group and IAC ("LESTC") as the code type group.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat;

static class STCIssuerItems
{
    /// <summary>
    /// A new list and new compiled Regex objects are built on every read.
    /// </summary>
    public static List<TpdIssuerIdCodeDescriptor> All =>
        new()
        {
            new TpdIssuerIdCodeDescriptor
            {
                // 339 is "5R" + LESTC + ":" + 9-character serial + 7-character PC + 8-digit CD =
                // 32 characters. 381 drops "5R" and ":" for 29, and 391, the only IsHumanReadable
                // one, is LESTC + serial = 14.
                Country = "CZ",
                Issuer = TpdIssuers.STC,
                CodeFormatName = "339_Pack_MR_v2",
                RegexExpression =
                    new Regex(
                        @"^(?<UPUIL>(?<DIR>5R)(?<IAC>LESTC)(?<DQ>:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{7})(?<CD>\d{8}))$",
                        RegexOptions.Compiled | RegexOptions.CultureInvariant),
                RegexListOfGroupsForIdentifier = new[] { "Serial", },
                RegexListOfGroupsForCodeType = new[] { "IAC", },
            },
          
            new TpdIssuerIdCodeDescriptor
            {
                Country = "CZ",
                Issuer = TpdIssuers.STC,
                CodeFormatName = "381_Pack_MR_v1",
                RegexExpression =
                    new Regex(
                        @"^(?<UPUIL>(?<IAC>LESTC)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{7})(?<CD>\d{8}))$",
                        RegexOptions.Compiled | RegexOptions.CultureInvariant),
                RegexListOfGroupsForIdentifier = new[] { "Serial", },
                RegexListOfGroupsForCodeType = new[] { "IAC", },
            },
            new TpdIssuerIdCodeDescriptor
            {
                Country = "CZ",
                Issuer = TpdIssuers.STC,
                CodeFormatName = "391_Pack_HR_v1",
                RegexExpression =
                    new Regex(
                        @"^(?<UPUIS>(?<IAC>LESTC)(?<Serial>[A-Za-z0-9]{9}))$",
                        RegexOptions.Compiled | RegexOptions.CultureInvariant),
                RegexListOfGroupsForIdentifier = new[] { "Serial", },
                RegexListOfGroupsForCodeType = new[] { "IAC", },
                IsHumanReadable = true
            }
        };
}
