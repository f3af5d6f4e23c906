using FluentValidation;
using Evribex.Tracking.Contract;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Event
{
    using FluentValidation;
    using Evribex.Tracking.Contract.ComplexType;
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;
    /// <summary>
    /// This event allows to store disaggregation (unpacking).
    /// It describes the situation when aggregated units of item (e.g. pallets or boxes) are decomposed.
    /// Another event should be used to describe the procedure of aggregation (packaging) of a new group of items.
    /// </summary>
    public class StoreDisaggregationRequest : StoreEventRequest
    {
        /// <summary>
        /// Gets or sets the parent item.
        /// </summary>
        [JsonProperty("parentItem")]
        [JsonPropertyName("parentItem")]
        public Item ParentItem { get; set; } = null;

        /// <summary>
        /// Unpacking only needs the parent item, and its contents are not checked here.
        /// </summary>
        public class StoreDisaggregationRequestValidator : AbstractValidator<StoreDisaggregationRequest>
        {
            public StoreDisaggregationRequestValidator()
            {
                Include(new StoreEventRequestValidator());
                // Only presence is checked here; the parent's own fields get no subtype rules.
                RuleFor(x => x.ParentItem).NotNull();
            }
        }
    }
}
