/*
 * Builds a GS1 element string step by step. Added values go into a private dictionary that
 * replaces the base lookup, so the inherited dictionary members and GetValue read them. Code is
 * built lazily by ToMachineReadable, in Position order, and cached until Clear or a successful
 * TryAdd resets it.
 */
using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.GS1
{
    public class ElementStringBuilder : ElementString
    {
        private readonly Dictionary<ApplicationIdentifier, AI.IValue> _v = new ();
        private string _code = null;

        public ElementStringBuilder()
        {
        }

        /// <summary>
        /// Entries keep their Position and ParsedId, so a builder from AsBuilder keeps the parsed
        /// order; Code is rebuilt, not copied.
        /// </summary>
        public ElementStringBuilder(IReadOnlyDictionary<ApplicationIdentifier, AI.IValue> copiedFrom)
        {
            foreach (var kvp in copiedFrom)
                _v.Add(kvp.Key, kvp.Value);
        }

        protected override IReadOnlyDictionary<ApplicationIdentifier, global::Evribex.Tracking.Logistic.GS1.AI.IValue> V => _v;

        public override string Code
        {
            // The cache holds only while every change to _v also sets _code back to null.
            get => _code ?? (_code = ToMachineReadable(this));
            protected set => _code = value;
        }

        public void Clear()
        {
            _code = null;
            _v.Clear();
        }

        public bool TryAdd(string aiTag, string value, bool checkValue = true, int? position = null)
        {
            if (string.IsNullOrEmpty(aiTag)) throw new ArgumentNullException(nameof(aiTag));

            if (!AI.TryParseId(aiTag, out var ai))
                throw new ArgumentOutOfRangeException(nameof(aiTag), "Not a parsable AI");

            return TryAdd(ai, value, checkValue, position);
        }

        public bool TryAdd(ApplicationIdentifier ai, string value, bool checkValue = true, int? position = null)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException(nameof(value));

            if (!ElementString.DataAttributesByCode.TryGetValue(AI.ToIdString(ai), out var metaData))
                throw new ArgumentOutOfRangeException(nameof(ai), "Not a recognized AI");

            // Without a position, the AI's numeric value is used: GTIN (01) gets 1 and serial (21)
            // gets 21, so the serial is written after the GTIN.
            if (!position.HasValue)
            {
                position = (int)ai;
            }

            // Duplicates return false before validation, so re-adding an AI with a bad value does
            // not throw.
            if (_v.ContainsKey(ai))
                return false;

            if (checkValue && !metaData.Validate(value))
                throw new ArgumentException($"Invalid value for {ai}: {value}");

            var valuePart = new ESBValue{AI = ai, MetaData = metaData, Value = value, ParsedId = AI.ToIdString(ai), Position = position.Value };
            _v.Add(ai, valuePart);

            _code = null;
            return true;
        }

        private class ESBValue : AI.IValue
        {
            public ApplicationIdentifier AI { get; init; }
            public AI.IMetaData MetaData { get; init; } = null;
            public string Value { get; init; } = null;
            public string ParsedId { get; init; } = null;
            public int Position { get; init; }
        }

    }
}
