/*
 * Produces a new list of eight ATOS descriptors: Country DK with prefix LEWL2, and Country NL with
 * prefix LEWL1. Every Serial, and the leading part of PC, uses a class of ASCII letters and digits
 * that leaves out B, I, O and lowercase l. The formats differ in the optional 5R...: wrapper and
 * in PC length. Because each regex is anchored, these lengths alone keep similar layouts from
 * matching each other's codes.
 */
using System.Collections.Generic;
using Evribex.Tracking.Repository.Tobacco.Domain.Models;
using System.Text.RegularExpressions;
namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat


{
    internal static class ATOSIssuerItems
    {
   	 public static List<TpdIssuerIdCodeDescriptor> All
    	{
		get
		{
	   		List<TpdIssuerIdCodeDescriptor> descriptors = new List<TpdIssuerIdCodeDescriptor>();

			// PC is 5 class characters followed by 14 digits, 19 in all. The full code is 43
			// characters: 5R, LEWL2, colon, 8-character Serial, 19-character PC, 8 digits.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DK",
				Issuer = TpdIssuers.ATOS,
				CodeFormatName = "409_Pack_MR_v3",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIS>5R)(?<IAC>LEWL2)(?<DQ>:)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{8})(?<PC>[AC-HJ-NP-Za-km-z0-9]{5}[0-9]{14})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Same 19-character PC as the entry above, but without 5R and the colon, giving 40
			// characters.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DK",
				Issuer = TpdIssuers.ATOS,
				CodeFormatName = "419_Pack_MR_CC_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LEWL2)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{8})(?<PC>[AC-HJ-NP-Za-km-z0-9]{5}[0-9]{14})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Shares the 409 prefix, but PC is only 5 characters, for a length of 29. A
			// 43-character 409 code cannot match here because the pattern is anchored at its end
			// after the 8 digits.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DK",
				Issuer = TpdIssuers.ATOS,
				CodeFormatName = "931_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIS>5R)(?<IAC>LEWL2)(?<DQ>:)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{8})(?<PC>[AC-HJ-NP-Za-km-z0-9]{5})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Same shape as 931_Pack_MR_v2 with prefix LEWL1 and Country NL. The leading 5R is
			// captured as DIR rather than DIS.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "NL",
				Issuer = TpdIssuers.ATOS,
				CodeFormatName = "921_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIR>5R)(?<IAC>LEWL1)(?<DQ>:)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{8})(?<PC>[AC-HJ-NP-Za-km-z0-9]{5})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DK",
				Issuer = TpdIssuers.ATOS,
				CodeFormatName = "261_TEST_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LEWL2)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{8})(?<PC>[AC-HJ-NP-Za-km-z0-9]{5})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Short form: LEWL2 plus an 8-character Serial, 13 characters. For LEWL2AC3DEFGH,
			// Serial is AC3DEFGH.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DK",
				Issuer = TpdIssuers.ATOS,
				CodeFormatName = "271_TEST_Pack_HR_v2",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>LEWL2)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

			// NL counterpart of 261_TEST_Pack_MR_v2, 26 characters long.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "NL",
				Issuer = TpdIssuers.ATOS,
				CodeFormatName = "221_TEST_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LEWL1)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{8})(?<PC>[AC-HJ-NP-Za-km-z0-9]{5})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "NL",
				Issuer = TpdIssuers.ATOS,
				CodeFormatName = "231_TEST_Pack_HR_v2",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>LEWL1)(?<Serial>[AC-HJ-NP-Za-km-z0-9]{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

	    		return descriptors;
		}
	    }
    }
}
