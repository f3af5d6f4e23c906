/*
 * Base for an application identifier that holds a single value, such as a GTIN or SSCC. The public
 * constructor validates a value and, if that fails, tries to repair its check digit. The static
 * TryParse instead matches the code against the metadata's identifiers and fills a parameterless
 * instance. Each instance is also a read-only dictionary with exactly one entry, its own AI mapped
 * to itself. Equality compares the identifier and value concatenated.
 */
#nullable disable
namespace Evribex.Tracking.Logistic.GS1
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    public abstract class NakedApplicationIdentifier : IGS1Code, IReadOnlyDictionary<ApplicationIdentifier, AI.IValue>, AI.IValue
    {
        public string Value { get; protected set; } = null;

        public string ParsedId { get; protected set; } = null;

        public AI.IMetaData MetaData { get; protected set; } = null;

        protected NakedApplicationIdentifier() {}

        /// <summary>
        /// previouslyChecked lets callers that built the value themselves skip validation.
        /// </summary>
        protected NakedApplicationIdentifier(string value, AI.IMetaData ai, bool previouslyChecked = false)
        {
            if (previouslyChecked || ai.Validate(value, ParseOptions.Default))
            {
                    this.Value = value;
            }
            else
            {
                // When validation fails, a check-digit repair is attempted. The value is accepted
                // only if the repair changed it and the result then validates.
                this.Value = Evribex.Tracking.Logistic.GS1.GS1CheckDigit.EnsureCheckDigit(ai, value, GS1CheckDigit.EnsureCheckDigitMode.SetOrAdd);
                    if (this.Value == value || !ai.Validate(this.Value, ParseOptions.Default))
                    {
                        throw new ArgumentException($"Invalid value '{value}' for AI {ai.AI}.");
                    }
            }
            this.MetaData = ai;
            this.ParsedId = ai.AI.ToIdString();
            this.MetaData = ai;
        }

        /// <summary>
        /// Method to check whether the parameter is an AI or not
        /// </summary>
        /// <param name="code">A naked code</param>
        /// <returns>Whether the string conforms to the metadata specification.</returns>
        protected static bool TryParse<TAI>(string code, Func<TAI> ctor, AI.IMetaData ai, ParseOptions options, [NotNullWhen(true)]out TAI naked)
            where TAI: NakedApplicationIdentifier
        {
            naked = null;
            if(string.IsNullOrEmpty(code))
            {
                return false;
            }

            // Identifiers are tried in list order, so when one is a prefix of another, the one
            // listed earlier wins.
            var gs1IdMatch = ai.Identifiers.FirstOrDefault(code.StartsWith);
            var usesGs1 = null != gs1IdMatch;
            if (null == gs1IdMatch && !options.HasFlag(ParseOptions.AllowMissingGS1Prefix))
            {
                return false;
            }

            if(gs1IdMatch == ai.DeprecatedAlias)
            {
                return false; // Do not pretend to decode deprecated AIs. Essentially they are considered non-existing.
            }

            // If no prefix matched, the id string of the metadata's AI is recorded as the parsed
            // id.
            string idNormalized = gs1IdMatch ?? ai.AI.ToIdString();

            if (usesGs1 && code.Length == idNormalized.Length)
            {
                return false; // the code only consists of the AI and thus does not contain any information. 
            }

            // Validation runs on the whole input code, using the caller's options.
            if (!ai.Validate(code, options))
            {
                return false;
            }

            // Fields are assigned directly, bypassing the validating constructor, because Validate
            // has already passed. Value keeps the code exactly as it was given.
            naked = ctor();
            naked.Value = code;
            naked.MetaData = ai;
            naked.ParsedId = idNormalized;

            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode() => this.ToElementString().GetHashCode();

        /// <inheritdoc />
        public override bool Equals([NotNullWhen(true)]object obj)
            => obj is IGS1Code gs1 && this.ToElementString() == gs1.ToElementString();

        /// <summary>
        /// Returns only the value, without the identifier that ToElementString puts in front of it.
        /// </summary>
        public override string ToString() => this.Value;

        /// <inheritdoc />
        public string ToElementString() => this.ParsedId + this.Value;

        /// <inheritdoc />
        public bool ContainsKey(ApplicationIdentifier key) => key == this.AI;

        /// <inheritdoc />
        public bool TryGetValue(ApplicationIdentifier key, out AI.IValue value)
        {
            // The single entry is keyed by this instance's AI, and the value returned is the
            // instance itself.
            if (this.ContainsKey(key))
            {
                value = this;
                    return true;
            }

            value = null;
                return false;
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<ApplicationIdentifier, AI.IValue>> GetEnumerator()
        {
            yield return new KeyValuePair<ApplicationIdentifier, AI.IValue>(this.AI, this);
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            yield return new KeyValuePair<ApplicationIdentifier, AI.IValue>(this.AI, this);
        }

        /// <inheritdoc />
        public IEnumerable<ApplicationIdentifier> Keys => new[] { this.AI };

        /// <inheritdoc />
        public IEnumerable<AI.IValue> Values => new[] { this };

        /// <inheritdoc />
        public int Count => 1;

        /// <summary>
        /// Reads through MetaData, so it needs an instance built by a constructor that takes
        /// metadata, or by TryParse. The parameterless constructor leaves MetaData null.
        /// </summary>
        public ApplicationIdentifier AI => this.MetaData.AI;

        /// <inheritdoc />
        public int Position => 0;

        /// <inheritdoc />
        public AI.IValue this[ApplicationIdentifier key]
        {
            get
            {
                // Any key other than this AI throws KeyNotFoundException, as the dictionary
                // contract requires.
                if (key != this.AI)
                {
                    throw new KeyNotFoundException();
                }

                return this;
            }
        }
    }
}
