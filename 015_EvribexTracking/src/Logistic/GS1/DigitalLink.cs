/*
 * Parses http or https GS1 Digital Link URIs into a read-only map from application identifier to
 * value, and turns a parsed link into a compressed URI, a canonical URI or an element string.
 * Parsing reads key/value pairs from the end of the path and stops at the first unknown key, so
 * anything before it becomes a path prefix. It then matches the key sequence against the patterns
 * built from shortPaths and adds the query parameters. When the implicit decompression option is
 * set, a compressed whole path or last segment is decoded by GS1BinaryReader. The static lookup
 * tables are built from AI.Definitions in field declaration order, and the matched path name picks
 * which subclass is created.
 */
using Evribex.Tracking.Logistic.GS1.Compression;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

#nullable enable
namespace Evribex.Tracking.Logistic.GS1
{
    public class DigitalLink : IGS1Code, IReadOnlyDictionary<ApplicationIdentifier, AI.IValue>
    {
        /// <summary>
        /// Application identifiers allowed as path keys; pkByCode keeps only definitions whose AI
        /// is listed here, so a path segment naming any other AI ends pair reading in TryParse.
        /// </summary>
        private static readonly ApplicationIdentifier[] pks = new ApplicationIdentifier[]
        {
            ApplicationIdentifier.Gtin,
            ApplicationIdentifier.Itip,
            ApplicationIdentifier.Gmn,
            ApplicationIdentifier.Cpid,
            ApplicationIdentifier.ShipTo,
            ApplicationIdentifier.BillTo,
            ApplicationIdentifier.PurchasedFrom,
            ApplicationIdentifier.ShipFor,
            ApplicationIdentifier.Gln,
            ApplicationIdentifier.PayTo,
            ApplicationIdentifier.GlnProd,
            ApplicationIdentifier.PGln,
            ApplicationIdentifier.Gsrnp,
            ApplicationIdentifier.Gsrn,
            ApplicationIdentifier.Gcn,
            ApplicationIdentifier.Sscc,
            ApplicationIdentifier.Gdti,
            ApplicationIdentifier.Ginc,
            ApplicationIdentifier.Gsin,
            ApplicationIdentifier.Grai,
            ApplicationIdentifier.Giai,
            ApplicationIdentifier.Cpv,
            ApplicationIdentifier.Lot,
            ApplicationIdentifier.Ser,
            ApplicationIdentifier.Cpsn,
            ApplicationIdentifier.Glnx,
            ApplicationIdentifier.RefNo,
            ApplicationIdentifier.Srin,
            ApplicationIdentifier.TpxCode,
            ApplicationIdentifier.UicExt
        };

        /// <summary>
        /// Path patterns, each a '/'-separated list of key names with '?' marking optional keys; a
        /// tuple adds an explicit path name, otherwise the name is the first key's DeprecatedAlias.
        /// The paths table strips the '?' and groups patterns by first key, keeping this order, and
        /// WalksThePath takes the first pattern that fits, so gtin/cpv/lot/ser is tried before
        /// gtin/tpx-code.
        /// </summary>
        private static readonly object[] shortPaths = new object[] {
            "gtin/cpv?/lot?/ser?"
            ,"itip/cpv?/lot?/ser?"
            ,"gmn"
            ,"cpid/cpsn?"
            ,"shipTo"
            ,"billTo"
            ,"purchasedFrom"
            ,"shipFor"
            ,"gln/glnx?"
            ,"payTo"
            ,"glnProd"
            ,"pgln"
            ,"gsrnp/srin?"
            ,"gsrn/srin?"
            ,"gcn"
            ,"sscc"
            ,"gdti"
            ,"ginc"
            ,"gsin"
            ,"grai"
            ,"giai"
            ,("gtin/tpx-code","upui-path")
            ,("pgln/uic-ext","eoid-path")
            ,("gln/uic-ext","fid-path")
            ,("giai/uic-ext","mid-path")
        };

        /// <summary>
        /// Result of Check: Plausible and PlausibleDeprecated come from the two path-shape
        /// patterns, PlausibleCompressed from a path that is one compressed segment.
        /// </summary>
        public enum Plausibility { Invalid, Plausible, PlausibleCompressed, PlausibleDeprecated };

        /// <summary>
        /// Encodes all values, whether from path, query or decompression, into binary and makes the
        /// GS1 base64 text the whole path of a new URI with the original scheme and host; the path
        /// prefix, port, query and non-GS1 data are not carried over.
        /// </summary>
        public Uri Compress(bool useOptimisations = true)
        {
            var (binData, length) = GS1BinaryWriter.Write(V.Values, useOptimisations);

            return new UriBuilder(Uri.Scheme, Uri.Host)
            {
                Path = BinaryUtils.ToGS1Base64String(binData.ToArray(), length)
            }.Uri;
        }

        /// <summary>
        /// Only the last path segment is decoded and earlier segments are ignored; the result is a
        /// plain DigitalLink with PathName and PathPrefix left unset, and ToDictionary throws if
        /// the decoded data holds an AI twice.
        /// </summary>
        public static DigitalLink Decompress(Uri compressed, ParseOptions options = ParseOptions.Default)
        {
            var lastUrlPathSegment = compressed.AbsolutePath.Split('/').Last();
            var val = GS1BinaryReader.ReadCompressedValues(lastUrlPathSegment).ToDictionary(v => v.AI);

            return new DigitalLink { Uri = compressed, V = val };
        }

        /// <summary>
        /// Backing map for every dictionary member below; it is set only by TryParse or Decompress,
        /// which is why the constructor is protected.
        /// </summary>
        private IReadOnlyDictionary<ApplicationIdentifier, AI.IValue> V { get; set; } = null!;
        /// <summary>
        /// Name of the matched path pattern, such as 'gtin' or 'upui-path'; Decompress does not set
        /// it.
        /// </summary>
        public string PathName { get; private set; } = null!;
        public Uri Uri { get; private set; } = null!;
        /// <summary>
        /// Path elements before the first GS1 key, joined with '/', or empty when the path starts
        /// with a key.
        /// </summary>
        public string? PathPrefix { get; private set; } = null!;
        /// <summary>
        /// Query parameters with unknown keys, kept only under DigitalLink_AllowNonGS1Data; the
        /// value is null when the parameter had no '='.
        /// </summary>
        public IEnumerable<(string, string)> NonGs1Data { get; private set; } = Enumerable.Empty<(string, string)>();

        protected DigitalLink()
        {

        }

        public IEnumerable<ApplicationIdentifier> Keys => V.Keys;

        public IEnumerable<AI.IValue> Values => V.Values;

        public int Count => V.Count;

        /// <summary>
        /// Throws KeyNotFoundException for a missing key, as the underlying dictionary indexer
        /// does; GetValue below behaves the same.
        /// </summary>
        public AI.IValue this[ApplicationIdentifier key] => V[key];

        public bool ContainsKey(ApplicationIdentifier key)
        {
            return V.ContainsKey(key);
        }

        public bool TryGetValue(ApplicationIdentifier key, [NotNullWhen(true)] out AI.IValue? value)
        {
            return V.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<ApplicationIdentifier, AI.IValue>> GetEnumerator()
        {
            return V.GetEnumerator();
        }

        /// <summary>
        /// Returns the raw string of the value, or null when the key is absent, rather than the
        /// IValue that TryGetValue gives.
        /// </summary>
        public string? GetValueOrDefault(ApplicationIdentifier key)
        {
            return V.TryGetValue(key, out var val) ? val.Value : null;
        }

        public string GetValue(ApplicationIdentifier key)
        {
            return V[key].Value;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return V.GetEnumerator();
        }

        /// <summary>
        /// A compiled path pattern: Order lists the keys in the sequence they may appear in the
        /// path, with Order[0] the first key.
        /// </summary>
        private class Path
        {
            public bool Mandatory { get; init; }
            public string Name { get; init; } = null!;
            public ApplicationIdentifier[] Order { get; init; } = null!;
        }

        /// <summary>
        /// Value read from a path pair; Position is 0 or negative, so these sort before query
        /// values, whose positions start at 1, and only this type feeds WalksThePath.
        /// </summary>
        private class PrimaryKeyValue : AI.IValue
        {
            public ApplicationIdentifier AI => Key.AI;
            public int Position { get; init; }

            AI.IMetaData AI.IValue.MetaData => Key;
            public AI.IMetaData Key { get; init; } = null!;

            public string Value { get; init; } = null!;
            public string ParsedId { get; init; } = null!;
        }

        /// <summary>
        /// Value read from a query parameter; ParsedId keeps the key text as written, and
        /// ToCanonicalUri writes only values of this type into its query.
        /// </summary>
        private class QueryParameterValue : AI.IValue
        {
            public ApplicationIdentifier AI { get; init; }
            public int Position { get; init; }
            public AI.IMetaData MetaData { get; init; } = null!;
            public string Value { get; init; } = null!;
            public string ParsedId { get; init; } = null!;

        }

        public static bool TryParse(string code
            , [NotNullWhen(true)] out DigitalLink? dl
            , ParseOptions options = ParseOptions.Default)
        {
            return TryParse(code, out dl, out _, options);
        }

        /// <summary>
        /// Fails with 'invalid uri' when the string is not an absolute URI; otherwise the Uri
        /// overload does every other check.
        /// </summary>
        public static bool TryParse(string code
            , [NotNullWhen(true)] out DigitalLink? dl
            , out string? reason
            , ParseOptions options = ParseOptions.Default)
        {
            dl = null;
            if (!Uri.TryCreate(code, UriKind.Absolute, out var uri))
            {
                reason = "invalid uri";
                return false;
            }

            return TryParse(uri, out dl, out reason, options);
        }

        /// <summary>
        /// An empty string also raises ArgumentNullException; any parse failure becomes a
        /// FormatException carrying the reason text.
        /// </summary>
        public static DigitalLink Parse(string code, ParseOptions options = ParseOptions.Default)
        {
            if (string.IsNullOrEmpty(code)) throw new ArgumentNullException(nameof(code));

            if (!TryParse(code, out DigitalLink? dl, out var reason, options))
            {
                throw new FormatException(reason!);
            }

            return dl!;
        }

        public static DigitalLink Parse(Uri uri, ParseOptions options = ParseOptions.Default)
        {
            if (!TryParse(uri, out DigitalLink? dl, out var reason, options))
            {
                throw new FormatException(reason!);
            }

            return dl!;
        }

        public static bool TryParse(Uri uri
            , [NotNullWhen(true)] out DigitalLink? dl
            , ParseOptions options = ParseOptions.Default)
        {
            return TryParse(uri, out dl, out _, options);
        }

        /// <summary>
        /// Steps run in a fixed order: URI checks, optional whole-URI decompression, path pairs,
        /// optional compressed last segment, prefix check, pattern match, query parameters, then
        /// subclass choice. reason starts as 'unexpected' so a return without its own message still
        /// reports something, and it is null on success.
        /// </summary>
        private static bool TryParse(Uri uri
            , [NotNullWhen(true)] out DigitalLink? dl
            , out string? reason
            , ParseOptions options = ParseOptions.Default)
        {
            reason = "unexpected";
            dl = null;

            if (!uri.IsAbsoluteUri)
            {
                reason = "uri not absolute";
                return false;
            }

            if (!IsSchemeValid(uri))
            {
                reason = "not http scheme";
                return false;
            }

            // Check tests the plausible and deprecated patterns first, so only a path that is a
            // single compressed segment with no query reaches Decompress here; any exception from
            // decoding becomes the reason.
            if (options.HasFlag(ParseOptions.DigitalLink_ImplicitDecompression)
                && Check(uri) is Plausibility.PlausibleCompressed
                && uri is var compressed)
            {
                try
                {
                    dl = Decompress(compressed, options);
                    return true;
                }
                catch (Exception ex)
                {
                    reason = "couldn't decompress " + ex.Message;
                    return false;
                }
            }


            // Drops the empty element before the leading '/' and reverses, so pairs are read from
            // the end of the path. Example: '/p/01/X/10/L' gives ['L','10','X','01','p'].
            var elements = uri.AbsolutePath.Split('/').Skip(1).Reverse().ToArray();

            var values = new Dictionary<ApplicationIdentifier, AI.IValue>();
            int pos = 0;

            // Reads key/value pairs into values. An unknown key stops reading but still returns
            // true, leaving the remaining elements as the path prefix; a repeated key, or a value
            // that fails unescaping or validation, returns false.
            bool write(IEnumerable<string> ppairs, ref string? reason)
            {
                foreach (var (k, v) in ParseHelper.RPairs(ppairs))
                {
                    if (!pkByCode.TryGetValue(k, out var pkMeta))
                    {
                        reason = "unknown primary key: '" + k + "'";
                        break;
                    }

                    // duplicate key in path
                    if (values.ContainsKey(pkMeta.AI))
                    {
                        reason = $"duplicate primary key in path: '{k}' - {pkMeta}";
                        return false;
                    }

                    var unescapedV = ParseHelper.Unescaped(v);

                    if (unescapedV is null || !pkMeta.Validate(unescapedV, options))
                    {
                        reason = $"invalid value: '{unescapedV}' for primary key '{k}' {pkMeta}";
                        return false;
                    }

                    // Positions count down from 0, so sorting ascending later gives the reverse of
                    // the order RPairs yields the pairs in.
                    values.Add(pkMeta.AI, new PrimaryKeyValue { Key = pkMeta, Value = unescapedV, Position = pos-- });
                }

                return true;
            }

            if (!write(elements, ref reason)) return false;

            // No key was found at the end of the path, so the last element may be a compressed
            // segment after uncompressed pairs, as in '/01/X/<compressed>'. This needs the
            // decompression option, a last element matching compressedElement and at least one
            // valid pair before it; otherwise the path is rejected.
            if (values.Count == 0 && elements.Length >= 3)
            {
                if (!(options.HasFlag(ParseOptions.DigitalLink_ImplicitDecompression)
                    && PlausibleCompressedElement(elements[0])
                    && write(elements.Skip(1), ref reason)) || values.Count == 0)
                {
                    reason = "invalid path '" + uri.AbsolutePath + "'";
                    return false;
                }

                // values.Add throws on an AI already taken from the path, and that exception is
                // also caught here and reported as a decompression failure.
                try
                {
                    foreach (var v in GS1BinaryReader.ReadCompressedValues(elements[0]))
                    {
                        values.Add(v.AI, v);
                    }
                }
                catch (Exception ex)
                {
                    reason = "couldn't decompress '" + elements[0] + "' " + ex.Message;
                    return false;
                }
            }

            // Each path key took two elements, so skipping values.Count * 2 of the reversed
            // elements and reversing the rest gives the leading non-GS1 part. Example:
            // '/p/01/X/10/L' holds two keys, skips four of five elements and yields 'p'.
            var prefix = string.Join("/", elements.Skip(values.Count * 2).Reverse());
            if (prefix.Length > 0 && !options.HasFlag(ParseOptions.DigitalLink_AllowNonGS1Data))
            {
                reason = "options doens't allow non gs1 data and found prefix '" + prefix + "'";
                return false;
            }

            // Only path keys, in path order, decide the pattern; decompressed and query values are
            // left out.
            var parsed = values.Values.OfType<PrimaryKeyValue>().OrderBy(p => p.Position).Select(p => p.Key.AI).ToArray();

            // A path that fits no pattern fails; there is no link type to give it.
            if (!WalksThePath(parsed, out var walkedPath))
            {
                reason = "invalid path";
                return false;

            }

            // Uri.Query includes the leading '?', which is removed before splitting on '&' or ';'.
            var query = uri.Query?.TrimStart('?');

            pos = 0;

            List<(string parsedId, string value)>? nonGs1Data = null;
            if (!string.IsNullOrEmpty(query))
            {
                // Splits each parameter at the first '=' only, so a value may itself contain '=';
                // a parameter without '=' gets a null value, and metaData is null for a key
                // missing from daByCode.
                var queryParams = from qp in query!.Split('&', ';')
                                  let b = new { qp, qpv = qp.Split(new[] { '=' }, 2) }
                                  let c = new { b, da = daByCode.TryGetValue(b.qpv[0], out var ai) ? ai : null }
                                  let d = new { c, dav = c.b.qpv.Skip(1).FirstOrDefault() }
                                  select (
                                      parsedId: d.c.b.qpv[0],
                                      metaData: d.c.da,
                                      davalue: d.dav
                                  );

                foreach (var (parsedId, metaData, davalue) in queryParams)
                {
                    if (metaData is null)
                    {
                        if (options.HasFlag(ParseOptions.DigitalLink_AllowNonGS1Data))
                        {
                            (nonGs1Data ??= new()).Add((parsedId, davalue));
                            continue;
                        }

                        reason = "unknown query parameter found";
                        return false;
                    }

                    var val = ParseHelper.Unescaped(davalue);

                    if (val is null)
                    {
                        reason = "missing query parameter value for " + metaData.Name;
                        return false;
                    }

                    if (!metaData.Validate(val, options))
                    {
                        reason = $"invalid value: '{davalue}' for query parameter '{metaData.AI}' {metaData}";
                        return false;
                    }

                    // GetIndexId maps the parsed key text to the AI to store the value under; a
                    // null result fails the parse without setting a new reason.
                    var ai = ParseHelper.GetIndexId(metaData, parsedId, false);
                    if (!ai.HasValue) return false;

                    // values also holds the path keys, so a query parameter repeating a path key
                    // is rejected as well as a repeated query key.
                    if (values.ContainsKey(ai.Value))
                    {
                        reason = "duplicate parameter value for " + metaData.Name;
                        return false;
                    }

                    // Query positions count up from 1, keeping query order after the path values.
                    values.Add(ai.Value, new QueryParameterValue { AI = ai.Value, ParsedId = parsedId, MetaData = metaData, Value = val, Position = ++pos });
                }
            }

            // The pattern name picks the subclass: a gtin path becomes SGtinDigitalLink when a
            // serial value is among the parsed values and GtinDigitalLink otherwise; unlisted
            // names give a plain DigitalLink.
            dl = walkedPath!.Name switch
            {
                "gtin" when !values.ContainsKey(ApplicationIdentifier.Ser) => new GtinDigitalLink(),
                "gtin" => new SGtinDigitalLink(),
                "itip" => new ItipDigitalLink(),
                "sscc" => new SsccDigitalLink(),
                "upui-path" => new UpuiDigitalLink(),
                _ => new DigitalLink()
            };

            dl.V = values;
            dl.PathName = walkedPath!.Name;
            dl.Uri = uri;
            dl.PathPrefix = prefix;

            if (nonGs1Data is not null)
                dl.NonGs1Data = nonGs1Data;

            reason = null;
            return true;
        }

        /// <summary>
        /// Candidates are the patterns whose first key equals the first parsed key, tried in
        /// shortPaths order. Each later key is searched from the index where the previous one was
        /// found, so keys may be skipped but not reordered. Example with gtin/cpv/lot/ser: [Gtin,
        /// Lot, Ser] finds Lot at 2 and Ser at 3 and matches; [Gtin, Ser, Lot] finds no Lot after
        /// 3, and gtin/tpx-code fails too.
        /// </summary>
        private static bool WalksThePath(ApplicationIdentifier[] parsed, out Path? walkedPath)
        {
            walkedPath = null;
            if (parsed.Length == 0 || !paths.TryGetValue(parsed[0], out var candidates))
                return false;

            foreach (var p in candidates)
            {
                if (p.Mandatory && p.Order.SequenceEqual(parsed))
                {
                    walkedPath = p;
                    return true;
                }

                // The search starts at 1 because Order[0] already equals parsed[0]; with a single
                // parsed key the loop does not run and the first candidate matches.
                int t = 1;
                for (int i = 1; i < parsed.Length; i++)
                {
                    t = Array.IndexOf(p.Order, parsed[i], t);
                    if (t < 0) break;
                }

                if (t < 0) continue;

                walkedPath = p;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the current path as it is, including any prefix, on the fixed host below, and
        /// rebuilds the query from query-parameter values only, sorted by numeric AI and keyed by
        /// the AI id string; non-GS1 parameters and decompressed values are dropped.
        /// </summary>
        public Uri ToCanonicalUri()
        {

            var queryItems = from v in Values.Where(v => v is QueryParameterValue).OrderBy(v => (int)v.AI)
                             select $"{v.AI.ToIdString()}={v.Value}";

            return new UriBuilder("https://id.gs1.org")
            {
                Path = Uri.AbsolutePath,
                Query = string.Join("&", queryItems)
            }.Uri;
        }

        /// <summary>
        /// Builds the element string from this link and passes both to ElementString to get its
        /// specialised form.
        /// </summary>
        public ElementString AsParsedElementString()
        {
            var parsedES = ElementString.GetInitializedSpecializedElementString(ToElementString(), this);
            return parsedES;
        }

        public string ToElementString() => ElementString.ToMachineReadable(this);

        /// <summary>
        /// Accepts only 'http' and 'https': the scheme must start with 'http' in any case and, if
        /// five characters long, end in 's'.
        /// </summary>
        private static bool IsSchemeValid(Uri uri)
        {
            if (!uri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return false;

            if (uri.Scheme.Length == 4) return true;
            if (uri.Scheme.Length == 5 && uri.Scheme[4] == 's') return true;

            return false;
        }

        public static Plausibility Check(string input)
        {
            if (!Uri.TryCreate(input, UriKind.Absolute, out var uri)) return Plausibility.Invalid;
            if (!IsSchemeValid(uri)) return Plausibility.Invalid;
            return Check(uri);
        }

        /// <summary>
        /// Looks only at path and query, not the scheme. Order matters: every path that fits
        /// plausible also fits deprecated, which adds the alphabetic key names.
        /// </summary>
        public static Plausibility Check(Uri input)
        {
            var pathAndQuery = input.PathAndQuery;

            if (string.IsNullOrWhiteSpace(pathAndQuery)) return Plausibility.Invalid;
            if (plausible.IsMatch(pathAndQuery)) return Plausibility.Plausible;
            if (deprecated.IsMatch(pathAndQuery)) return Plausibility.PlausibleDeprecated;
            if (compressed.IsMatch(pathAndQuery)) return Plausibility.PlausibleCompressed;

            return Plausibility.Invalid;
        }

        /// <summary>
        /// Anchored only at the start: a first numeric key segment, a value beginning with four
        /// digits and at most one more key/value pair are checked, and anything after them is
        /// allowed.
        /// </summary>
        private static readonly Regex plausible = new("^(((/(01|8006|8013|8010|414|417|8017|8018|255|00|253|401|402|8003|8004)/)(\\d{4}[^/]+)(/[^/]+/[^/]+)?[/]?(\\?([^?\\n]*))?(#([^\\n]*))?))", RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex deprecated = new("^(((/(01|gtin|8006|itip|8013|gmn|8010|cpid|414|gln|417|party|8017|gsrnp|8018|gsrn|255|gcn|00|sscc|253|gdti|401|ginc|402|gsin|8003|grai|8004|giai)/)(\\d{4}[^/]+)(/[^/]+/[^/]+)?[/]?(\\?([^?\\n]*))?(#([^\\n]*))?))", RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// One segment of at least five base64url characters must fill the whole path and query, so
        /// any query string excludes it; compressedElement tests the same for a single element.
        /// </summary>
        private static readonly Regex compressed = new("^((/[0-9A-Za-z_-]{5,}$))", RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex compressedElement = new("^[0-9A-Za-z_-]{5,}$", RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.Compiled);

        public static bool PlausibleCompressedElement(string pathElement)
        {
            return compressedElement.IsMatch(pathElement);
        }

        /// <summary>
        /// Maps every identifier string of a primary-key definition to its metadata; ToDictionary
        /// throws during type initialisation if two definitions share an identifier.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AI.IMetaData> pkByCode = AI.Definitions.Join(pks, ai => ai.AI, pk => pk, (ai, pk) => new { ai, pk })
                        .SelectMany(
                                b => b.ai.Identifiers, (b, id) => new { id, b.ai }
                                )
                        .ToDictionary(k => k.id, v => v.ai);

        /// <summary>
        /// The same map over all definitions, used to look up query parameter keys.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AI.IMetaData> daByCode = AI.Definitions.SelectMany(ai => ai.Identifiers, (ai, id) => new { id, ai })
                        .ToDictionary(k => k.id, v => v.ai);

        /// <summary>
        /// Static initialisers run in declaration order, so this table must stay below shortPaths
        /// and pkByCode, which it reads. Each element, with '?' removed, is looked up as an
        /// identifier and otherwise by metadata Name, and First throws if neither fits. The result
        /// maps each first-key AI to the patterns starting with it, in shortPaths order.
        /// </summary>
        private static readonly IReadOnlyDictionary<ApplicationIdentifier, Path[]> paths = shortPaths
        .Select(sp => new { sp, ssp = sp as string })
        .Select(b => new { b, spp = b.sp as (string pathString, string pathName)? })
        .Select(b => new { b, pathString = b.b.ssp ?? b.spp!.Value.pathString })
        .Select(b => new
        {
            b,
            pathStringElements = b.pathString.Split('/')
        })
        .Select(b => new
        {
            b,
            aiElements = b.pathStringElements
                 .Select(p => pkByCode.TryGetValue(p.TrimEnd('?'), out var pk) ? pk : pkByCode.Values.First(pk => pk.Name == p.TrimEnd('?')))
                 .ToList()
        })
        .Select(b => new
        {
            b,
            deprecatedPathString = b.b.b.b.spp?.pathName ?? ((AI.MetaData)b.aiElements[0]).DeprecatedAlias
        })
        .Select(e => new
        {
            e,
            p = new Path
            {
                Name = e.deprecatedPathString,
                Order = e.b.aiElements
                     .Select(m => m.AI)
                     .ToArray()
            }
        })
        .GroupBy(e => e.p.Order[0], e => e.p)
        .Select(gpai => (k: gpai.Key, v: gpai.ToArray()))
        .ToDictionary(k => k.k, v => v.v);
    }
}
