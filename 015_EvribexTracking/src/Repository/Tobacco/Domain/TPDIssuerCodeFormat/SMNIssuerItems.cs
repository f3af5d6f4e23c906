/*
 * Lists the code formats of issuer SMN for country SI. Each is a descriptor with an anchored
 * regex, the named group that holds the identifier (Serial) and the group that gives the code type
 * (IAC). The 661 formats add a "5R" DIR prefix and a ":" after the issuer code, the 771 formats
 * omit both, and both end with a 5-character PC and an 8-digit CD. The 671 formats, flagged
 * IsHumanReadable, stop after the serial.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat;

static class SMNIssuerItems
{
   /// <summary>
   /// Expression-bodied, so each read builds a new list with new compiled Regex objects;
   /// TpdIssuerIdCodeDescriptor.All reads it once.
   /// </summary>
   public static List<TpdIssuerIdCodeDescriptor> All =>
        new ()
        {  new TpdIssuerIdCodeDescriptor
            {
                // Lengths: 771 codes are 6 + 11 + 5 + 8 = 30 characters, 661 codes add "5R" and
                // ":" for 33, and 671 codes are 6 + 11 = 17. The v1 patterns require the serial to
                // start with "1", so any code a v1 pattern accepts is also accepted by the v4
                // pattern of the same number.
                Country = "SI",
                Issuer = TpdIssuers.SMN,

                CodeFormatName = "771_Pack_MR_v4",

                RegexExpression = new Regex (@"^(?<UPUIL>(?<IAC>QCSGSE)(?<Serial>[A-Za-z0-9][A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),

                RegexListOfGroupsForIdentifier = new[] { "Serial", },

                RegexListOfGroupsForCodeType = new[] { "IAC", },
            },

          new TpdIssuerIdCodeDescriptor
          {
              Country = "SI",
              Issuer = TpdIssuers.SMN,

              CodeFormatName = "671_Pack_HR_v4",

              RegexExpression = new Regex (@"^(?<UPUIS>(?<IAC>QCSGSE)(?<Serial>[A-Za-z0-9][A-Za-z0-9]{10}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),

              RegexListOfGroupsForIdentifier = new[] { "Serial", },

              RegexListOfGroupsForCodeType = new[] { "IAC", },
              IsHumanReadable = true

          } ,
            new TpdIssuerIdCodeDescriptor
            {
                Country = "SI",
                Issuer = TpdIssuers.SMN,

                 CodeFormatName = "661_Pack_MR_v4",

                RegexExpression = new Regex (@"^(?<UPUIL>(?<DIR>5R)(?<IAC>QCSGSE)(?<DQ>:)(?<Serial>[A-Za-z0-9][A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),

                RegexListOfGroupsForIdentifier = new[] { "Serial", },

                RegexListOfGroupsForCodeType = new[] { "IAC", },
            },

            new TpdIssuerIdCodeDescriptor
            {
                Country = "SI",
                Issuer = TpdIssuers.SMN,

                CodeFormatName = "661_Pack_MR_v1",

                RegexExpression = new Regex (@"^(?<UPUIL>(?<DIR>5R)(?<IAC>QCSGSE)(?<DQ>:)(?<Serial>[1][A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),

                RegexListOfGroupsForIdentifier = new[] { "Serial", },

                RegexListOfGroupsForCodeType = new[] { "IAC", },
            },

              new TpdIssuerIdCodeDescriptor
              {
                  Country = "SI",
                  Issuer = TpdIssuers.SMN,

                   CodeFormatName = "671_Pack_HR_v1",

                  RegexExpression = new Regex (@"^(?<UPUIS>(?<IAC>QCSGSE)(?<Serial>[1][A-Za-z0-9]{10}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),

                  RegexListOfGroupsForIdentifier = new[] { "Serial", },

                  RegexListOfGroupsForCodeType = new[] { "IAC", },
                  IsHumanReadable = true

              },



                new TpdIssuerIdCodeDescriptor
                {
                    Country = "SI",
                    Issuer = TpdIssuers.SMN,

                     CodeFormatName = "771_Pack_MR_v1",

                    RegexExpression = new Regex (@"^(?<UPUIL>(?<IAC>QCSGSE)(?<Serial>[1][A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{5})(?<CD>\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),

                    RegexListOfGroupsForIdentifier = new[] { "Serial", },

                    RegexListOfGroupsForCodeType = new[] { "IAC", },
                }
        };
}
