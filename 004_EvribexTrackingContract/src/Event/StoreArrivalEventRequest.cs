using FluentValidation;
using Evribex.Tracking.Contract;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Event
{
    /// <summary>
    /// This event informs the recipient about the impending arrival of goods and items in specific location.
    /// </summary>
    public class StoreArrivalEventRequest : StoreEventItemRequest
    {
        /// <summary>
        /// Gets or sets a value indicating whether [is returned].
        /// </summary>
        [JsonProperty("isReturned")]
        [JsonPropertyName("isReturned")]
        public bool? IsReturned { get; set; }
        /// <summary>
        /// Gets or sets the documents.
        /// </summary>
        [JsonProperty("documents")]
        [JsonPropertyName("documents")]
        public List<string> Documents { get; set; } = null;

        /// <summary>
        /// Arrival adds a required returned flag to the common item-event rules.
        /// </summary>
        public class StoreArrivalEventRequestValidator : AbstractValidator<StoreArrivalEventRequest>
        {
            public StoreArrivalEventRequestValidator()
            {
                Include(new StoreEventItemRequestValidator());
                // IsReturned is nullable so that an omitted flag can be told apart from false and
                // rejected.
                RuleFor(x => x.IsReturned).NotNull();
                // A missing document list passes, but each entry that is present must be
                // non-empty.
                RuleForEach(x => x.Documents).NotEmpty();
            }
        }
    }
}
