using FluentValidation;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Event
{
    #region StoreObservationEventRequest
    /// <summary>
    /// Request interface for recording observation of an item or aggregated item.
    /// </summary>
    public class StoreObservationEventRequest : StoreEventItemRequest
    {
        /// <summary>
        /// An array of keys of documents related to event. Document must exist.
        /// </summary>
        [JsonProperty("documents")]
        [JsonPropertyName("documents")]
        public List<string> Documents { get; set; } = null;

        /// <summary>
        /// Adds document key checks to the shared item event rules.
        /// </summary>
        public class StoreObservationEventRequestValidator : AbstractValidator<StoreObservationEventRequest>
        {
            /// <summary>
            /// The inherited rules run first. The document key rule applies only to the keys
            /// actually present.
            /// </summary>
            public StoreObservationEventRequestValidator()
            {
                Include(new StoreEventItemRequest.StoreEventItemRequestValidator());
                // Rejects empty or whitespace-only keys. A null list passes.
                RuleForEach(x => x.Documents).NotEmpty();
            }
        }
    }
    #endregion
}
