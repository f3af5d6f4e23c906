/*
 * Parses a semicolon-separated list of allowed code lengths and tests a code's length against it;
 * a null list lets any non-empty code pass.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Evribex.Tracking.Logistic
{
    [Obsolete]
    public static class ItemTypeHelper
    {
	    public static bool TryParseLenghts(string? codeLengths,[NotNullWhen(false)] out int[] lengths)
	    {
		    if (string.IsNullOrEmpty(codeLengths))
		    {
				lengths = null!;
				return true;
		    }

		    // "12;20" gives [12, 20]; a non-numeric part makes int.Parse throw.
		    lengths = codeLengths?.Split(';').Select(int.Parse).ToArray() ?? Array.Empty<int>();
		    return true;
	    }
	    public static bool IsCodeLengthValid(int[]? codeLengths, string? code)
	    {
		    if (string.IsNullOrEmpty(code))
			    return false;
		    if (codeLengths is null)
			    return true;
		    return codeLengths.Any(c => c == code.Length);
	    }
    }

}
