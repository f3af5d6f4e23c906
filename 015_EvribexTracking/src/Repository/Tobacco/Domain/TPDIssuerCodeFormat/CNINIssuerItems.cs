/*
 * Builds a new list of three CNIN descriptors for Country RO, all with the prefix LECNI. Each uses
 * a 9-character mixed-case alphanumeric Serial as its identifier and the prefix as its code type,
 * inside a regex anchored at both ends.
 */
using System.Collections.Generic;
using Evribex.Tracking.Repository.Tobacco.Domain.Models;
using System.Text.RegularExpressions;
namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat


{
    internal static class CNINIssuerItems
    {
   	 public static List<TpdIssuerIdCodeDescriptor> All
    	{
		get
		{
	   		List<TpdIssuerIdCodeDescriptor> descriptors = new List<TpdIssuerIdCodeDescriptor>();

			// Length 31: 5R captured as DIR, LECNI, colon, 9-character Serial, 6-character PC, 8
			// digits.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "RO",
				Issuer = TpdIssuers.CNIN,
				CodeFormatName = "159_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIR>5R)(?<IAC>LECNI)(?<DQ>:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{6})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Same parts without the 5R and colon wrapper, 28 characters. For example,
			// LECNIabc123XYZ followed by 6 PC characters and 8 digits gives Serial abc123XYZ.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "RO",
				Issuer = TpdIssuers.CNIN,
				CodeFormatName = "621_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LECNI)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{6})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			// Short form of 14 characters, LECNI plus Serial, with IsHumanReadable set.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "RO",
				Issuer = TpdIssuers.CNIN,
				CodeFormatName = "631_Pack_HR_v2",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>LECNI)(?<Serial>[A-Za-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

	    		return descriptors;
		}
	    }
    }
}
