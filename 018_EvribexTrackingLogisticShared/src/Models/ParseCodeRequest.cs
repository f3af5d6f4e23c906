/*
 * Immutable input for parsing a code. It carries the raw code, the resolver families allowed to
 * handle it, and an optional pre-parsed GS1 code or URI.
 */
using Evribex.Tracking.Logistic.Shared.Interfaces;
using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Shared.Models
{
    public class ParseCodeRequest
    {
        /// <summary>
        /// The resolver sequence is stored as passed. A lazily built sequence is therefore
        /// re-evaluated each time it is iterated.
        /// </summary>
        public ParseCodeRequest(
            string itemCode, 
            IEnumerable<ItemResolverFamily> enabledResolvers, 
            IGS1Code? gS1Code = null,
            Uri? uri = null)
        {
            ItemCode = itemCode;
            EnabledResolvers = enabledResolvers;
            GS1Code = gS1Code;
            Uri = uri;
        }

        public string ItemCode { get; }

        public IEnumerable<ItemResolverFamily> EnabledResolvers { get; }

        public IGS1Code? GS1Code { get; }

        public Uri? Uri { get; }
    }
}
