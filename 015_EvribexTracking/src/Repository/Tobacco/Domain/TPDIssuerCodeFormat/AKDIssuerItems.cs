/*
 * Returns a newly built list of six AKD descriptors for Country HR: three layouts, each in a _v1
 * and a _v3 variant. Serials here allow only uppercase letters and digits, unlike the mixed-case
 * classes used for several other issuers. Every regex is anchored, so a string matches only if its
 * full length fits. That length is 33 characters for the 5R...: form, 30 without that wrapper, and
 * 16 for the short IsHumanReadable form.
 */
using System.Collections.Generic;
using Evribex.Tracking.Repository.Tobacco.Domain.Models;
using System.Text.RegularExpressions;
namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat


{
    internal static class AKDIssuerItems
    {
   	 public static List<TpdIssuerIdCodeDescriptor> All
    	{
		get
		{
	   		List<TpdIssuerIdCodeDescriptor> descriptors = new List<TpdIssuerIdCodeDescriptor>();

			// In the _v1 variants the 11-character Serial must start with the digit 1. For
			// 5RLEAKD:1ABCDEFGHIJ followed by 6 PC characters and 8 digits, Serial is 1ABCDEFGHIJ.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "HR",
				Issuer = TpdIssuers.AKD,
				CodeFormatName = "181_Pack_MR_v1",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIS>5R)(?<IAC>LEAKD)(?<DQ>:)(?<Serial>[1][A-Z0-9]{10})(?<PC>[A-Z0-9]{6})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "HR",
				Issuer = TpdIssuers.AKD,
				CodeFormatName = "191_Pack_HR_v1",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>LEAKD)(?<Serial>[1][A-Z0-9]{10}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

			// Same parts as 181_Pack_MR_v1 but without the leading 5R and colon.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "HR",
				Issuer = TpdIssuers.AKD,
				CodeFormatName = "761_Pack_MR_v1",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LEAKD)(?<Serial>[1][A-Z0-9]{10})(?<PC>[A-Z0-9]{6})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			// Serial here is any 11 uppercase letters or digits, a superset of the _v1 rule. Every
			// code accepted by 181_Pack_MR_v1 therefore also matches this entry, and the list
			// keeps the _v1 entry first.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "HR",
				Issuer = TpdIssuers.AKD,
				CodeFormatName = "181_Pack_MR_v3",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIS>5R)(?<IAC>LEAKD)(?<DQ>:)(?<Serial>[A-Z0-9]{11})(?<PC>[A-Z0-9]{6})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			
			// Short form: LEAKD followed by the 11-character Serial, with no PC or CD.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "HR",
				Issuer = TpdIssuers.AKD,
				CodeFormatName = "191_Pack_HR_v3",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>LEAKD)(?<Serial>[A-Z0-9]{11}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "HR",
				Issuer = TpdIssuers.AKD,
				CodeFormatName = "761_Pack_MR_v3",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LEAKD)(?<Serial>[A-Z0-9]{11})(?<PC>[A-Z0-9]{6})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

	    		return descriptors;
		}
	    }
    }
}
