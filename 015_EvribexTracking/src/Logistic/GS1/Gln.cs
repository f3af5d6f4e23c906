/*
 * Parses GLN text into Gln or Sgln objects and formats an Sgln back into URN or element-string
 * form. Gln parsing first tries plain 12- or 13-digit input. If that fails, it tries an SGLN URN,
 * then optionally the same URN with the namespace prefix added, and finally the input with all
 * dots removed. ParseOptions flags turn on the length, check-digit and company-prefix checks, and
 * a 12-digit input gets a computed check digit appended. Sgln parsing splits company prefix,
 * location and extension with a regex, rebuilds the 13-digit GLN and validates the extension. The
 * Parse methods throw the exception that TryParseInternal returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Logistic.GS1;

/// <summary>
/// Represents a GS1 Global Location Number, either a regular Gln, 
/// or a GLN with Extension (<see cref="Sgln"/>: Sequential GLN)
/// </summary>
public class Gln
{
    /// <summary>
    /// The parsers always store 13 digits here, including the check digit, and the protected
    /// constructor means instances come only from parsing or from Sgln.
    /// </summary>
    public string Gln13 { get; init; } = null!;
    #region Constructor
    protected Gln(){}
    #endregion
    #region parsing
    
    private static readonly Regex glnRegex = new("^\\d{12,13}$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    
    /// <summary>
    /// BriveriaLax is used so that both plain GLNs and extended forms are accepted.
    /// </summary>
    public static bool IsValidGlnOrSglnLax(string input) => TryParse(input, out _, ParseOptions.BriveriaLax);
    public static Gln Parse(string input, ParseOptions options = ParseOptions.Default)
    {
        var (success, error) = TryParseInternal(input, out var gln, options);
        if (success)
        {
            return gln!;
        }
        
        // Every failure path in TryParseInternal returns an exception, so error is non-null
        // whenever success is false.
        throw error!;
    }
    public static bool TryParse(string input, [NotNullWhen(true)] out Gln? gln, ParseOptions options = ParseOptions.Default) => TryParseInternal(input, out gln, options).success;
    private static (bool success, Exception? error) TryParseInternal(string input, out Gln? gln, ParseOptions options)
    {
        gln = null;
        if (input is null) return (false, new ArgumentNullException(nameof(input)));

        if (!glnRegex.IsMatch(input))
        {
            // maybe a sgln?
            var (success, fail) = Sgln.TryParseInternal(input, out var sgln, options);
            if (success)
            {
                gln = sgln;
                return (true, null);
            }

            if (options.HasFlag(ParseOptions.AllowMissingGS1Prefix))
            {
                (success, fail) = Sgln.WithoutUrnPrefix.TryParseInternal(input, out sgln, options, "epc:id:sgln");
            }

            if (success)
            {
                gln = sgln;
                return (true, null);
            }
            
            input = input.Replace(".", "");
            if (!success && !glnRegex.IsMatch(input))
            {
                return (false, new FormatException("Doesn't match the required format. " + fail!.Message)); 
            }
        }

        // With CheckLengths set, a 12-digit GLN without its check digit is rejected.
        if (options.HasFlag(ParseOptions.CheckLengths) && input.Length is not 13)
        {
            return (false, new FormatException("Invalid length. Glns are 13 chars"));
        }

        string gln13;
        if (input.Length is 13)
        {
            // Without CheckDigitalSignatures, a 13th digit is kept as given even if it is wrong.
            if (options.HasFlag(ParseOptions.CheckDigitalSignatures) && !GS1CheckDigit.ValidateCheckDigit(13, input, ParseOptions.Default))
            {
                return (false, new FormatException("GLN is 13 chars and last char isn't the check digit"));
            }
            gln13 = input;
        }
        else
        {
            var checkDigit = GS1CheckDigit.CalculateCheckDigit(13, input);
            // Adding 0x30 turns the digit into its ASCII character, so 7 becomes '7'.
            gln13 = input + (char)(0x30 + checkDigit);
        }

        // The prefix lookup runs on the full 13 digits, so the check digit can never be part of a
        // matched key.
        if (options.HasFlag(ParseOptions.CheckGS1CompanyPrefix) && CompanyPrefixTools.GetCompanyPrefixLength(gln13) is null)
        {
            return (false, new FormatException("GLN doesn't start with a known prefix"));
        }

        gln = new Gln { Gln13 = gln13 };
        return (true, null);
    }
    #endregion
}

/// <summary>
/// Sequential GLN with an extension field
/// </summary>
public sealed class Sgln : Gln
{
    internal Sgln(){}
    public override string ToString() => ToString(true);
    /// <summary>
    /// With Gln13 "1234567890128", prefix length 7 and extension "0", the URN form is
    /// "urn:epc:id:sgln:1234567.89012.0". The check digit is dropped and the extension is
    /// percent-escaped.
    /// </summary>
    public string ToString(bool asUrn) => (asUrn ? $"urn:{UrnNamespace}:" : "") + Gln13.Substring(0, GS1CompanyPrefixLength) + "." + Gln13.Substring(GS1CompanyPrefixLength, 12 - GS1CompanyPrefixLength) + "." + Uri.EscapeDataString(Extension);

    public string ToElementString(ApplicationIdentifier glnId = ApplicationIdentifier.Gln)
    {
        StringBuilder ss = new();
        // Appends the enum's integer value as the identifier in front of the 13 digits.
        ss.Append((int)glnId);
        ss.Append(Gln13);
        // Extension 254 is only appended when an extension is present.
        if (!string.IsNullOrEmpty(Extension))
        {
            ss.Append((int)ApplicationIdentifier.Glnx);
            ss.Append(Extension);
        }
        return ss.ToString();
    }

    public string UrnNamespace { get; internal init; } = DefaultUrnNamespace;
    
    /// <summary>
    /// These defaults apply only when an initializer omits the property; the parsers always set
    /// both.
    /// </summary>
    public int GS1CompanyPrefixLength { get; internal init; } = 6;
    public string Extension { get; internal init; } = "0";

    public const string DefaultUrnNamespace = "epc:id:sgln";
    
    
    public static Sgln Parse(string input, ParseOptions options = ParseOptions.Default)
    {
        var (success, error) = TryParseInternal(input, out var sgln, options);
        if (success)
        {
            return sgln!;
        }
        
        throw error!;
    }
    public static bool TryParse(string input, [NotNullWhen(true)] out Sgln? sgln, ParseOptions options = ParseOptions.Default) => TryParseInternal(input, out sgln, options).success;
    internal static (bool success, Exception? error) TryParseInternal(string input, out Sgln? sgln, ParseOptions options = ParseOptions.Default)
    {
        sgln = null;
        if (input is null) return (false, new ArgumentNullException(nameof(input)));
        // Text without "urn:" is allowed only when AllowMissingGS1Prefix is set, which is why the
        // regex makes the URN part optional.
        if (!input.StartsWith("urn:", StringComparison.Ordinal) && !options.HasFlag(ParseOptions.AllowMissingGS1Prefix)) return (false, new FormatException("Not a urn"));

        var match = sglnRegex.Match(input);
        if (!match.Success)
        {
            return (false, new FormatException("Doesn't match the required format"));
        }

        var urnNamespace = match.Groups["namespace"];

        if (!input.StartsWith("urn:", StringComparison.Ordinal) && !options.HasFlag(ParseOptions.AllowMissingGS1Prefix))
        {
            return (false, new FormatException("Not in a valid sgln urn"));
        }
        
        var companyPrefix = match.Groups["cp"].Value;
        var cpLen = companyPrefix.Length;
        // The bounds come from the company prefix table, so they follow the loaded data.
        if (options.HasFlag(ParseOptions.CheckLengths) && cpLen < CompanyPrefixTools.MinPrefixLength)
        {
            return (false, new FormatException($"Invalid company prefix length. Company prefix must be >= {CompanyPrefixTools.MinPrefixLength} chars"));
        }
        if (options.HasFlag(ParseOptions.CheckLengths) && cpLen > CompanyPrefixTools.MaxPrefixLength)
        {
            return (false, new FormatException($"Invalid company prefix length. Company prefix must be <= {CompanyPrefixTools.MaxPrefixLength} chars"));
        }

        var location = match.Groups["loc"].Value;
        // The location must make prefix plus location exactly 12 digits; for example, a 7-digit
        // prefix needs 5.
        if (options.HasFlag(ParseOptions.CheckLengths) && location.Length != (12 - cpLen))
        {
            return (false, new FormatException($"Invalid location reference length, expected {(12 - cpLen)}"));
        }

        // Only a prefix the table knows, with a different length, is rejected; a prefix the table
        // doesn't know passes this check.
        if (options.HasFlag(ParseOptions.CheckGS1CompanyPrefix) && CompanyPrefixTools.GetCompanyPrefixLength(companyPrefix) is {} gs1CpLen && gs1CpLen != cpLen)
        {
            return (false, new FormatException($"Invalid company prefix length. Company prefix should be {gs1CpLen} chars"));
        }

        // Prefix plus location under 12 digits is rejected, which can happen when
        // CheckLengths is off; extra digits past 12 are dropped.
        if ((companyPrefix + location).Length < 12)
        {
            return (false, new FormatException("Company prefix and location reference must have at least 12 digits"));
        }
        // Any check digit in the input is never read; it is always recomputed from the first 12
        // digits.
        var gln12 = (companyPrefix + location).Substring(0, 12);
        var checkDigit = GS1CheckDigit.CalculateCheckDigit(13, gln12);
        var gln13 = gln12 + (char)(0x30+checkDigit);
        // The extension is unescaped before validation, which mirrors the escaping in ToString.
        var ext = Uri.UnescapeDataString(match.Groups["ext"].Value);

        if (!glnx.Validator(ext, options))
        {
            return (false, new FormatException("Invalid GLN extension found"));
        }

        sgln = new Sgln {
            Gln13 = gln13, 
            Extension = ext, 
            GS1CompanyPrefixLength = cpLen,
            UrnNamespace = string.IsNullOrEmpty(urnNamespace.Value) ? DefaultUrnNamespace : urnNamespace.Value
        };
        
        return (true, null);
        
    }

    /// <summary>
    /// Company prefix is the digit run before the first dot, location may be empty digits, and
    /// everything after the second dot is the extension; ExplicitCapture keeps only the named
    /// groups.
    /// </summary>
    private static readonly Regex sglnRegex = new("^(urn:(?<namespace>([a-z]+:)+sgln):)?(?<cp>(\\d+))\\.(?<loc>(\\d*))\\.(?<ext>.*)$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture);
    private static readonly AI.TypeInfo glnx = AI.InClass(AI.CharClass.XChar, 1, 20);
    #region Prefix Excluded
    public static class WithoutUrnPrefix
    {
        /// <summary>
        /// The namespace must match the regex, meaning colon-terminated lowercase segments ending
        /// in "sgln", or parsing fails.
        /// </summary>
        public static Sgln Parse(string input, ParseOptions options = ParseOptions.Default, string urnNamespace = DefaultUrnNamespace) => Sgln.Parse($"urn:{urnNamespace}:{input}", options);
        public static bool TryParse(string input, [NotNullWhen(true)] out Sgln? sgln, ParseOptions options = ParseOptions.Default, string urnNamespace = DefaultUrnNamespace) => Sgln.TryParse($"urn:{urnNamespace}:{input}", out sgln, options);
        
        internal static (bool success, Exception? error) TryParseInternal(string input, out Sgln? sgln, ParseOptions options = ParseOptions.Default, string urnNamespace = DefaultUrnNamespace) => Sgln.TryParseInternal($"urn:{urnNamespace}:{input}", out sgln, options);
    }
    #endregion
}

/// <summary>
/// Helper to convert parsed GS1 values to a human readable string
/// </summary>
public static class HumanReadableExtensions
{
    public static string ToHumanReadable(this IReadOnlyDictionary<ApplicationIdentifier, AI.IValue> values)
    {
        // Values are ordered by Position and joined as "(id)value" pairs with no separator between
        // them.
        var strings = values.OrderBy(v => v.Value.Position).Select(v => $"({v.Value.ParsedId}){v.Value.Value}");
        return string.Join(string.Empty, strings);
    }

}
