/*
 * Builds a new list of three BNB descriptors for Country BG. Each regex is anchored, captures a
 * 9-character mixed-case alphanumeric Serial as the identifier, and captures the prefix as the
 * code type.
 */
using System.Collections.Generic;
using Evribex.Tracking.Repository.Tobacco.Domain.Models;
using System.Text.RegularExpressions;
namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat


{
    internal static class BNBIssuerItems
    {
   	 public static List<TpdIssuerIdCodeDescriptor> All
    	{
		get
		{
	   		List<TpdIssuerIdCodeDescriptor> descriptors = new List<TpdIssuerIdCodeDescriptor>();

			// The [RN] class makes the prefix LEBGR or LEBGN, and IAC captures the one found.
			// Length 32: 5R, prefix, colon, Serial, 7-character PC, 8 digits.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "BG",
				Issuer = TpdIssuers.BNB,
				CodeFormatName = "401_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIR>5R)(?<IAC>LEBG[RN])(?<DQ>:)(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{7})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			// Same parts without 5R and the colon, 29 characters.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "BG",
				Issuer = TpdIssuers.BNB,
				CodeFormatName = "881_Pack_MR_v2",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LEBG[RN])(?<Serial>[A-Za-z0-9]{9})(?<PC>[A-Za-z0-9]{7})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			// Short form of 14 characters. For LEBGN123456789, IAC is LEBGN and Serial is
			// 123456789.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "BG",
				Issuer = TpdIssuers.BNB,
				CodeFormatName = "411_Pack_HR_v2",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>LEBG[RN])(?<Serial>[A-Za-z0-9]{9}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

	    		return descriptors;
		}
	    }
    }
}
