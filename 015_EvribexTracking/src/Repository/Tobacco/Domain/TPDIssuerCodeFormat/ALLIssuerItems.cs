/*
 * Assembles a new list of six descriptors under the ALL issuer. Three have Country SK and the
 * prefix LEDTC or TSDTC. The other three use the prefix QCALL with Country FI or IE, whatever
 * prefix the format name carries. Each regex is anchored at both ends and fixes the length of
 * every part. Each descriptor names Serial as identifier and IAC as code type.
 */
using System.Collections.Generic;
using Evribex.Tracking.Repository.Tobacco.Domain.Models;
using System.Text.RegularExpressions;
namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat


{
    internal static class ALLIssuerItems
    {
   	 public static List<TpdIssuerIdCodeDescriptor> All
    	{
		get
		{
	   		List<TpdIssuerIdCodeDescriptor> descriptors = new List<TpdIssuerIdCodeDescriptor>();

			// The IAC alternation captures whichever prefix appeared, so the code type comes out
			// as LEDTC or TSDTC. Length 31: 5R (captured as DIR), prefix, colon, 9-character
			// Serial, 6-character PC, 8 digits.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "SK",
				Issuer = TpdIssuers.ALL,
				CodeFormatName = "SK_399_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIR>5R)(?<IAC>LEDTC|TSDTC)(?<DQ>:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{6})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Here the separator is the two characters U:, captured as BDRDQ. PC has 4 characters,
			// giving a total length of 30.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "FI",
				Issuer = TpdIssuers.ALL,
				CodeFormatName = "SE_ALL_871_Pack_MR_v1",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIR>5R)(?<IAC>QCALL)(?<BDRDQ>U:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{4})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "FI",
				Issuer = TpdIssuers.ALL,
				CodeFormatName = "SE_ALL_441_TEST_Pack_MR_v1",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>QCALL)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{4})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Short QCALL form with a 9-character Serial, 14 characters in all. Its Country is IE,
			// while the other QCALL entries use FI.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "IE",
				Issuer = TpdIssuers.ALL,
				CodeFormatName = "SE_ALL_451_TEST_Pack_HR_v1",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>QCALL)(?<Serial>[A-Za-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "SK",
				Issuer = TpdIssuers.ALL,
				CodeFormatName = "SK_ALL_681_Pack_MR_v1",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LEDTC|TSDTC)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{6})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "SK",
				Issuer = TpdIssuers.ALL,
				CodeFormatName = "SK_ALL_691_Pack_HR_v1",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>LEDTC|TSDTC)(?<Serial>[A-Za-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

			return descriptors;
		}
	    }
    }
}
