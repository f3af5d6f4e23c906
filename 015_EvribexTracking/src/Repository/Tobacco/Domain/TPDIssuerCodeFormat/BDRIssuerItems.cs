/*
 * Returns a new list of five BDR descriptors, all with Country DE, using either the prefix 000 or
 * QCBDR. For all its overlapping ranges, the Serial class accepts every ASCII letter and digit
 * plus & * + < > ?. The PC class also accepts !. Each regex is anchored, with fixed lengths for
 * Serial (10), PC (20) and CD (8 digits).
 */
using System.Collections.Generic;
using Evribex.Tracking.Repository.Tobacco.Domain.Models;
using System.Text.RegularExpressions;
namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat


{
    internal static class BDRIssuerItems
    {
   	 public static List<TpdIssuerIdCodeDescriptor> All
    	{
		get
		{
	   		List<TpdIssuerIdCodeDescriptor> descriptors = new List<TpdIssuerIdCodeDescriptor>();

			// IAC is 0{3}, the literal 000. Full length 41: 000, 10-character Serial, 20-character
			// PC, 8 digits.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DE",
				Issuer = TpdIssuers.BDR,
				CodeFormatName = "121_TEST_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>0{3})(?<Serial>[A-HIJ-NOP-Za-klmonp-z0-9\\&\\*\\+<>\\?]{10})(?<PC>[A-HIJ-NOP-Za-klmonp-z0-9\\&\\*\\+<>\\?!]{20})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DE",
				Issuer = TpdIssuers.BDR,
				CodeFormatName = "131_TEST_Pack_HR_v2",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>0{3})(?<Serial>[A-HIJ-NOP-Za-klmonp-z0-9\\&\\*\\+<>\\?]{10}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

			// Longest layout here, 47 characters: 5R, QCBDR, U: (captured as BDRDQ), Serial, PC
			// and CD. For 5RQCBDRU:AB&*+<>?12 followed by 20 PC characters and 8 digits, Serial is
			// AB&*+<>?12.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DE",
				Issuer = TpdIssuers.BDR,
				CodeFormatName = "201_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIR>5R)(?<IAC>QCBDR)(?<BDRDQ>U:)(?<Serial>[A-HIJ-NOP-Za-klmonp-z0-9\\&\\*\\+<>\\?]{10})(?<PC>[A-HIJ-NOP-Za-klmonp-z0-9\\&\\*\\+<>\\?!]{20})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Short form of 15 characters: QCBDR plus Serial. The ! is rejected here, since only
			// the PC class allows it.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DE",
				Issuer = TpdIssuers.BDR,
				CodeFormatName = "211_Pack_HR_v2",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>QCBDR)(?<Serial>[A-HIJ-NOP-Za-klmonp-z0-9\\&\\*\\+<>\\?]{10}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "DE",
				Issuer = TpdIssuers.BDR,
				CodeFormatName = "311_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>QCBDR)(?<Serial>[A-HIJ-NOP-Za-klmonp-z0-9\\&\\*\\+<>\\?]{10})(?<PC>[A-HIJ-NOP-Za-klmonp-z0-9\\&\\*\\+<>\\?!]{20})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

	    		return descriptors;
		}
	    }
    }
}
