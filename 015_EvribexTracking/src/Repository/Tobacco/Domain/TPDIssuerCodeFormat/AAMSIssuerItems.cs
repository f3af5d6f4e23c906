/*
 * Builds, on every read of All, a new list of six code-format descriptors for the AAMS issuer, all
 * with Country IT. Each descriptor pairs a format name with a compiled, culture-invariant regex.
 * Each regex is anchored at both ends, so only a whole string matches. Each descriptor names
 * Serial as its identifier group and IAC as its code-type group. The entries flagged
 * IsHumanReadable hold the short form: prefix plus Serial only, under the UPUIS group instead of
 * UPUIL.
 */
using System.Collections.Generic;
using Evribex.Tracking.Repository.Tobacco.Domain.Models;
using System.Text.RegularExpressions;
namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat


{
    internal static class AAMSIssuerItems
    {
   	 public static List<TpdIssuerIdCodeDescriptor> All
    	{
		get
		{
	   		// A fresh list is returned each time, so a caller can add or remove entries without
	   		// changing what other callers get.
	   		List<TpdIssuerIdCodeDescriptor> descriptors = new List<TpdIssuerIdCodeDescriptor>();

			// Fixed length 31: LEITA, 10 alphanumerics, 8 alphanumerics, 8 digits. For
			// LEITAAB12CD34EFX1Y2Z3W412345678, IAC is LEITA and Serial is AB12CD34EF.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "IT",
				Issuer = TpdIssuers.AAMS,
				CodeFormatName = "911_Pack_MR_v3",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>LEITA)(?<Serial>[A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{8})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "IT",
				Issuer = TpdIssuers.AAMS,
				CodeFormatName = "601_Pack_MR_v3",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIS>25S)(?<IAC>LEITA)(?<Serial>[A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{8})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "IT",
				Issuer = TpdIssuers.AAMS,
				CodeFormatName = "611_Pack_HR_v3",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>LEITA)(?<Serial>[A-Za-z0-9]{10}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

			// Total length 34. The literal colon is captured as DQ and 5R as DIS, and neither
			// group is listed as identifier or code type.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "IT",
				Issuer = TpdIssuers.AAMS,
				CodeFormatName = "219_Pack_MR_v4",
				RegexExpression = new Regex("^(?<UPUIL>(?<DIS>5R)(?<IAC>LEITA)(?<DQ>:)(?<Serial>[A-Za-z0-9]{10})(?<PC>[A-Za-z0-9]{8})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});

			// This layout uses the prefix IT1WZ and shorter parts: a 7-character Serial and a
			// 4-character PC, 24 characters in all.
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "IT",
				Issuer = TpdIssuers.AAMS,
				CodeFormatName = "601_Pack_MR_v1",
				RegexExpression = new Regex("^(?<UPUIL>(?<IAC>IT1WZ)(?<Serial>[A-Za-z0-9]{7})(?<PC>[A-Za-z0-9]{4})(?<CD>\\d{8}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" }
			});
			descriptors.Add(new TpdIssuerIdCodeDescriptor
			{
				Country = "IT",
				Issuer = TpdIssuers.AAMS,
				CodeFormatName = "611_Pack_HR_v1",
				RegexExpression = new Regex("^(?<UPUIS>(?<IAC>IT1WZ)(?<Serial>[A-Za-z0-9]{7}))$", RegexOptions.Compiled | RegexOptions.CultureInvariant),
				RegexListOfGroupsForIdentifier = new[] { "Serial" },
				RegexListOfGroupsForCodeType = new[] { "IAC" },
				IsHumanReadable = true
			});

	    		return descriptors;
		}
	    }
    }
}
