using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Evribex.Tracking.Logistic.GS1
{
    /// <summary>
    /// Represents a base class for ElementStrings, providing foundational
    /// attributes and methods for specialized handling of GS1 element strings. 
    /// Captures a generic element string, containing attributes relevant to data capture 
    /// or exchange in a GS1 context. Subtypes will offer more specialized handling 
    /// depending on the contained AI's.
    /// </summary>
    public class ElementString : IGS1Code, IReadOnlyDictionary<ApplicationIdentifier, AI.IValue>
    {
        private static readonly string BracketedGs1 = "<gs>";
        private const char Gs1Char = (char)0x1d;
        /// <summary>
        /// Two-character tails after a leading ']' that mark a symbology prefix; the parser skips
        /// these three characters before reading identifiers.
        /// </summary>
        private static readonly HashSet<string> gs1HeaderTail;

        protected static IReadOnlyDictionary<string, AI.IMetaData> DataAttributesByCode { get; private set; }

        static ElementString()
        {
            /* Symbology identifiers that may prefix an element string */
            gs1HeaderTail = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                { "d2", "c1", "e0", "q3" };

            // Indexes every metadata entry by each of its identifier strings; ToDictionary throws
            // if two definitions share an identifier.
            Dictionary<string, AI.IMetaData> dict =
                AI.Definitions.SelectMany(ai => ai.Identifiers, (ai, id) => (id, ai))
                    .ToDictionary(k => k.id, v => v.ai);

            /*
             * The element string uses its own GTIN definition for "01"
             */
            dict[AI.GtinInElementString.Identifiers.First()] = AI.GtinInElementString;
            // Assigned once in the static constructor, so every parse and builder shares this
            // lookup.
            DataAttributesByCode = dict;
        }

        /// <summary>
        /// Contained GS1 'string'
        /// </summary>
        public virtual string Code { get; protected set; } = null;

        /// <summary>
        /// Holds the parsed values; it is null until GetInitializedSpecializedElementString assigns
        /// it, so the dictionary members throw on a bare instance.
        /// </summary>
        protected virtual IReadOnlyDictionary<ApplicationIdentifier, AI.IValue> V { get; private set; } = null;

        /// <summary>
        /// Creates a new instance of the ElementString class.
        /// </summary>
        protected ElementString()
        {
        }

        #region IEnumerable/Dictionary methods

        public IEnumerable<ApplicationIdentifier> Keys => V.Keys;
        public IEnumerable<AI.IValue> Values => V.Values;
        public int Count => V.Count;

        public AI.IValue this[ApplicationIdentifier key] => V[key];

        public bool ContainsKey(ApplicationIdentifier key) => V.ContainsKey(key);

        public bool TryGetValue(ApplicationIdentifier key, [NotNullWhen(true)] out AI.IValue value) =>
            V.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<ApplicationIdentifier, AI.IValue>> GetEnumerator() => V.GetEnumerator();

        /// <summary>
        /// Returns null for a missing key, unlike GetValue, which throws KeyNotFoundException.
        /// </summary>
        public string GetValueOrDefault(ApplicationIdentifier key) => V.TryGetValue(key, out var metaData)
            ? metaData.Value
            : null;

        public string GetValue(ApplicationIdentifier key) => V[key].Value;

        #endregion

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => V.GetEnumerator();

        /// <summary>
        /// Parses a string code into an ElementString object using specified options.
        /// </summary>
        /// <param name="code">The string code to be parsed into an ElementString.</param>
        /// <param name="options">The ParseOptions used during the Parsing Operation. (Default: <see cref="Evribex.Tracking.Logistic.GS1.ParseOptions.Default"/>).</param>
        /// <returns>Returns a newly constructed ElementString; throws a <see cref="FormatException"/> if the code cannot be parsed.</returns>
        public static ElementString Parse(string code, ParseOptions options = ParseOptions.Default)
        {
            // A null or empty code throws, but whitespace is passed on and reported by
            // PrivateParse as a FormatException.
            if (string.IsNullOrEmpty(code)) throw new ArgumentNullException(nameof(code));

            if (!TryParse(code, out var es, out var reason, options)) throw new FormatException(reason);

            return es;
        }

        /// <summary>
        /// Attempts to parse the provided string code into an ElementString object according to specified parsing options.
        /// </summary>
        /// <param name="code">The string code to be parsed.</param>
        /// <param name="es">When this method returns, contains the ElementString object constructed by parsing the code, if the conversion succeeded; otherwise, null. </param>
        /// <param name="options">The ParseOptions used during the Parsing Operation. (Default: <see cref="Evribex.Tracking.Logistic.GS1.ParseOptions.Default"/>).</param>
        /// <returns>True if the code was successfully parsed into an ElementString; otherwise, false.</returns>
        public static bool TryParse(string code, [NotNullWhen(true)] out ElementString es,
            ParseOptions options = ParseOptions.Default) =>
            TryParse(code, out es, out _, options);


        private static bool TryParse(string code, [NotNullWhen(true)] out ElementString es,
            [NotNullWhen(false)] out string reason, ParseOptions options = ParseOptions.Default)
        {
            es = null;

            if (!PrivateParse(code, options, out var elements, out reason))
                return false;

            // The original text, including any symbology prefix and separators, is kept as Code;
            // it is not rebuilt from the values.
            es = GetInitializedSpecializedElementString(code, elements);

            return true;
        }

 
        /// <summary>
        /// Checks run from most to least specific: GTIN with serial gives SGtin, GTIN alone gives
        /// Gtin, then SSCC, otherwise the plain base type.
        /// </summary>
        private static ElementString GetSpecializedElementString(IReadOnlyDictionary<ApplicationIdentifier, AI.IValue> values)
        {
            if (values.ContainsKey(ApplicationIdentifier.Gtin) && values.ContainsKey(ApplicationIdentifier.Ser))
                return new SGtinElementString();

            if (values.ContainsKey(ApplicationIdentifier.Gtin)) return new GtinElementString();

            if (values.ContainsKey(ApplicationIdentifier.Sscc)) return new SsccElementString();

            return new ElementString();
        }


        internal static ElementString GetInitializedSpecializedElementString(string code,
            IReadOnlyDictionary<ApplicationIdentifier, AI.IValue> values)
        {
            var es = GetSpecializedElementString(values);

            es.V = values;
            es.Code = code;

            return es;
        }

        private static bool PrivateParse(string code, ParseOptions options,
            [NotNullWhen(true)] out Dictionary<ApplicationIdentifier, AI.IValue> values,
            [NotNullWhen(false)] out string reason)
        {
            values = null;
            reason = null;

            if (string.IsNullOrWhiteSpace(code))
                return SetError(out reason, "Empty CODE!");

            var i = 0;
            // For example "]d201..." starts reading at index 3, just after "]d2".
            if (code.Length >= 3 && code[0] == ']' && gs1HeaderTail.Contains(code.Substring(1, 2)))
            {
                i = 3;
            }

            values = new Dictionary<ApplicationIdentifier, AI.IValue>();

            byte position = 0;
            // Stops once two or fewer characters remain, since fewer than three characters are
            // ignored rather than parsed, so a trailing fragment of that size is dropped without
            // an error.
            while (code.Length - i >2)
            {
                // Tag length comes from the leading digits alone; an unknown leading digit returns
                // -1 and ends the parse with an error.
                var keyLength = GetTagSize(code, i);
                if (keyLength <= 0 || (keyLength + i) > code.Length)
                    return SetError(out reason, $"Key not found [{code[i..]}]");

                var parsedId = code[i..(i + keyLength)];
                if (!DataAttributesByCode.TryGetValue(parsedId, out var metaData))
                    return SetError(out reason, $"Unknown Key [{parsedId}]");

                // Repeating an identifier is rejected, so each key appears once in the result.
                if (values.ContainsKey(metaData.AI))
                    return SetError(out reason, $"Tag {parsedId} already present! [{code[i..]}]");

                var valueIndex = i + parsedId.Length;

                if (metaData.IsFixedLength)
                {
                    // A fixed-length value must be complete; for example a 14-character value
                    // needs 14 characters left after the tag.
                    if (code.Length - valueIndex < metaData.Type.MaxLength)
                        return SetError(out reason, $"Tag value truncated [{parsedId}/{code[i..]}]");

                    var value = code.Substring(valueIndex, metaData.Type.MaxLength);

                    if (!metaData.Validate(value, options: options))
                        return SetError(out reason, $"invalid value: '{value}' for key'{parsedId}'");

                    //Add
                    values[metaData.AI] = new ESValue { AI = (ApplicationIdentifier)int.Parse(parsedId), ParsedId = parsedId, Value = value, MetaData = metaData, Position = position++ };

                    //Set next start
                    i = valueIndex + metaData.Type.MaxLength;

                    // An optional separator after a fixed-length value is skipped so that the next
                    // tag starts in the right place.
                    if (i < code.Length && code[i] == Gs1Char)
                    {
                        // Skip <GS> (Gs1Char)
                        ++i;
                    }
                    else if (options.HasFlag(ParseOptions.ElementString_AllowBracketedGs) &&
                             i + 4 <= code.Length &&
                             code.Substring(i, 4).Equals(BracketedGs1, StringComparison.OrdinalIgnoreCase))
                    {
                        // Skip <GS> Bracketed
                        i += 4;
                    }
                }
                else
                {
                    #region Find where our Value Ends

                    // The value ends at the first bracketed separator when that option is set, or
                    // else at the first GS character, or else at the end of the string.
                    var bracketEndIndex = -1;

                    // 2.1 Check for Bracketed <GS> - "<gs>"
                    if (options.HasFlag(ParseOptions.ElementString_AllowBracketedGs))
                    {
                        bracketEndIndex = code.IndexOf(BracketedGs1, i, StringComparison.OrdinalIgnoreCase);
                    }

                    // 2.2 Look for '<GS1/1d>' in code, start search in 'value' index
                    if (bracketEndIndex < 0)
                    {
                        bracketEndIndex = code.IndexOf(Gs1Char, i);
                    }

                    // 2.3 If still -1, Take whole string as value
                    if (bracketEndIndex < 0)
                    {
                        bracketEndIndex = code.Length;
                    }

                    #endregion


                    // Capped at the type's maximum length, so an overlong run without a separator
                    // is split and the remainder is read as the next tag.
                    var valueLength = Math.Min(bracketEndIndex - valueIndex, metaData.Type.MaxLength);
                    var value = code.Substring(valueIndex, valueLength);

                    if (!metaData.Validate(value, options: options))
                        return SetError(out reason, $"invalid value: '{value}' for key'{parsedId}'");

                    values[metaData.AI] = new ESValue { AI = metaData.AI, ParsedId = parsedId, Value = code.Substring(valueIndex, valueLength), MetaData = metaData, Position = position++ };

                    // Moves past the tag and value; valueIndex already equals i plus the tag
                    // length.
                    i += parsedId.Length + valueLength; //Set next start

                    if (i < code.Length && code[i] == Gs1Char)
                    {
                        // Skip <GS> (Gs1Char)
                        ++i;
                    }
                    else if (options.HasFlag(ParseOptions.ElementString_AllowBracketedGs) &&
                             i + 4 <= code.Length &&
                             code.Substring(i, 4).Equals(BracketedGs1, StringComparison.OrdinalIgnoreCase))
                    {
                        // Skip <GS> Bracketed
                        i += 4;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The number of characters in the identifier is chosen from its first one or two digits,
        /// for example "01" gives 2, "310x" gives 4 and "422" gives 3.
        /// </summary>
        private static int GetTagSize(string code, int i)
        {
            // Reads code[i + 1] for some first digits; the loop guarantees at least three
            // characters remain, so that index is in range.
            return code[i] switch
            {
                /*2d..-3d..*/
                '0' or '1' or '9' => 2,
                '2' => code[i + 1] switch
                {
                    '0' or '1' or '2' => 2,
                    _ => 3
                },
                /*3nnn*/
                '3' => code[i + 1] switch
                {
                    '0' or '7' => 2,
                    _ => 4
                },
                /*4nnn*/
                '4' => code[i + 1] switch
                {
                    '0' or '1' or '2' => 3,
                    _ => 4
                },
                /*7nnn*/
                '7' => code[i + 1] == '1' ? 3 : 4,
                /*8nnn*/
                '8' => 4,
                _ => -1
            };
        }
        
        private static bool SetError(out string error, string errorMessage)
        {
            error = errorMessage;
            return false;
        }

        /// <summary>
        /// Return the underlying GS1 'string'
        /// </summary>
        /// <returns>GS1 identification key valued pairs concatenated with the appropriate GS-Bytes as defined in the ISO/IEC 646</returns>
        public override string ToString() => Code;

        string IGS1Code.ToElementString() => Code;
        
        /// <summary>
        /// Serializes a collection of ApplicationIdentifiers and their values into a machine-readable string representation.
        /// </summary>
        /// <param name="values">A read-only dictionary where keys are ApplicationIdentifiers and values are their corresponding values.</param>
        /// <returns>A string representation of the ApplicationIdentifiers and their values, formatted for machine reading.</returns>
        public static string ToMachineReadable(IReadOnlyDictionary<ApplicationIdentifier, AI.IValue> values)
        {
            var sb = new StringBuilder();

            var gsNeeded = false;
            // Values are written in Position order; a separator follows only a variable-length
            // value that has another value after it, and never at the end.
            var orderedValues = values.Values.OrderBy(v => v.Position);
            foreach (var value in orderedValues)
            {
                if (gsNeeded) sb.Append(Gs1Char);
                sb.Append(value.ParsedId);
                sb.Append(value.Value);
                gsNeeded = !value.MetaData.IsFixedLength;
            }

            var ret = sb.ToString();
            return ret;
        }

        /// <summary>
        /// Copies the entries into a mutable builder; the values themselves are shared, not copied.
        /// </summary>
        public ElementStringBuilder AsBuilder() => new (this);

        private class ESValue : AI.IValue
        {
            public ApplicationIdentifier AI { get; init; }
            public int Position { get; init; }
            public AI.IMetaData MetaData { get; init; } = null;
            public string Value { get; init; } = null;
            public string ParsedId { get; init; } = null;
        }
    }
}
