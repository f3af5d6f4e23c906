/*
 * Loads, once in the static constructor, an embedded gzip-compressed JSON table that maps GS1
 * prefix strings to company prefix lengths, and derives length bounds from it.
 * GetCompanyPrefixLength looks up the leading digits of a value in that table, longest candidate
 * first. ToSgln uses that lookup to split a GLN into company prefix and location reference when it
 * builds an Sgln. IsValid does not consult the table; it only checks the numeric range. Every
 * member depends on the static constructor, which throws if no resource name ends with the
 * expected suffix or if deserialization returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace Evribex.Tracking.Logistic.GS1;

public static class CompanyPrefixTools
{
    static CompanyPrefixTools()
    {
        // First takes the first resource whose name ends with the suffix, and the using disposes
        // the GZipStream once parsing is done.
        using var r = typeof(CompanyPrefixTools).Assembly.GetManifestResourceNames().Where(n => n.EndsWith("gcpprefixformatlist.json.gz"))
            .Select(n => (emb: typeof(CompanyPrefixTools).Assembly.GetManifestResourceStream(n)!, n))
            .Select(b => new GZipStream(b.emb, CompressionMode.Decompress)).First();
        var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true };
        var root = JsonSerializer.Deserialize<GcpPrefixFormatListRoot>(r, options) ?? throw new InvalidProgramException("Couldn't deserialize GCP Table");
        // Entries with a GcpLength of 0 are dropped, and ToDictionary throws if the table lists
        // the same prefix twice.
        prefixLengths = root.GcpPrefixFormatList.Entry.Where(x => x.GcpLength is not 0).ToDictionary(x => x.Prefix, x => x.GcpLength);
        MinPrefixLength = prefixLengths.Values.Min();
        MaxPrefixLength = prefixLengths.Values.Max();
        // These are the lengths of the lookup keys, not company prefix lengths, and they bound the
        // substring search in GetCompanyPrefixLength.
        MinPrefixPrefixLength = prefixLengths.Keys.Select(k => k.Length).Min();
        MaxPrefixPrefixLength = prefixLengths.Keys.Select(k => k.Length).Max();
        // A run of nines as long as the longest company prefix; for example, a maximum length of 5
        // gives 99999.
        MaxPrefix = long.Parse( new string('9',MaxPrefixLength));
        MinPrefix = 0L;
    }

    private static readonly Dictionary<string, int> prefixLengths;

    private static readonly int MinPrefixPrefixLength;
    private static readonly int MaxPrefixPrefixLength;
    public static readonly int MinPrefixLength;
    public static readonly int MaxPrefixLength;
    public static readonly long MaxPrefix;
    public static readonly long MinPrefix;
    
    public static bool IsValid([NotNullWhen(true)]string? companyPrefix) => IsValidInternal(companyPrefix).success;

    internal static (bool success, string? error) IsValidInternal([NotNullWhen(true)] string? companyPrefix)
    {
        if (companyPrefix is null)
        {
            return (false, "Company prefix can't be null");
        }

        // Accepted values run from MinPrefix inclusive to MaxPrefix exclusive, and anything
        // long.TryParse rejects fails here too.
        if (!long.TryParse(companyPrefix, out var v) || v < MinPrefix || v >= MaxPrefix)
        {
            return (false, "Company prefix must be a string of digits see https://www.gs1.org/standards/id-keys/company-prefix");
        }
        
        return (true, null);
    }

    private record GcpPrefixFormatListRoot(List<string> _disclaimer, GcpPrefixFormatList GcpPrefixFormatList);
    private record GcpPrefixFormatList(DateTime Date, List<GcpEntry> Entry);
    private record GcpEntry(string Prefix, int GcpLength);

    public static int? GetCompanyPrefixLength(string companyPrefixedValue)
    {
        if (companyPrefixedValue is null) throw new ArgumentNullException(nameof(companyPrefixedValue));
        // A value shorter than the smallest company prefix length returns null without any lookup.
        if (companyPrefixedValue.Length < MinPrefixLength) return null;
        
        // Tries the longest candidate first: with key lengths 1 to 3 and input "0123", it tries
        // "012", then "01", then "0", and the first hit wins.
        for (var i = Math.Min(companyPrefixedValue.Length, MaxPrefixPrefixLength); i >= MinPrefixPrefixLength; i--)
        {
            if (prefixLengths.TryGetValue(companyPrefixedValue.Substring(0, i), out var v))
            {
                return v;
            }
        }

        return null;
    }

    public static Sgln ToSgln(this Gln gln, string extension = "0", string urnNamespace = Sgln.DefaultUrnNamespace, int? fallbackCompanyPrefixLength = null)
    {
        // An existing Sgln keeps its own prefix length and extension, so the extension and
        // fallback arguments are ignored and only urnNamespace is applied.
        if (gln is Sgln sgln)
        {
            return new Sgln
            {
                Gln13 = sgln.Gln13,
                GS1CompanyPrefixLength = sgln.GS1CompanyPrefixLength,
                Extension = sgln.Extension,
                UrnNamespace = urnNamespace
            };
        }
        
        if(gln?.Gln13 is null) throw new ArgumentNullException(nameof(gln));
        var gln13 = gln.Gln13;
        // The table result takes precedence over the fallback, and the method throws only when
        // both are null.
        var gs1CompanyPrefixLength = GetCompanyPrefixLength(gln13) ?? fallbackCompanyPrefixLength ?? throw new ArgumentOutOfRangeException("Invalid GLN or out of date company prefix table");
        return new Sgln
        {
            Gln13 = gln13,
            GS1CompanyPrefixLength = gs1CompanyPrefixLength,
            Extension = extension,
            UrnNamespace = urnNamespace
        };
    }
}
