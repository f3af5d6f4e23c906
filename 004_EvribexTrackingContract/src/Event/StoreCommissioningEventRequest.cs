using System.Collections.Generic;
using FluentValidation;
using Evribex.Tracking.Contract;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Event
{
    using ProductCode = System.String;

    /// <summary>
    /// This event informs the tracking platform about the creation of a new item.
    /// </summary>
    public class StoreCommissioningEventRequest : StoreEventRequest
    {
        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        [JsonProperty("items")]
        [JsonPropertyName("items")]
        public List<CommissioningItem> Items { get; set; } = null;
        /// <summary>
        /// Gets or sets the product code.
        /// </summary>
        [JsonProperty("productCode")]
        [JsonPropertyName("productCode")]
        public ProductCode ProductCode { get; set; } = null;
        /// <summary>
        /// Gets or sets the documents.
        /// </summary>
        [JsonProperty("documents")]
        [JsonPropertyName("documents")]
        public List<string> Documents { get; set; } = null;

        /// <summary>
        /// Creation event: the product code and at least one item are required, and every item must
        /// pass the commissioning-item rules.
        /// </summary>
        public class StoreCommissioningEventRequestValidator : AbstractValidator<StoreCommissioningEventRequest>
        {
            public StoreCommissioningEventRequestValidator()
            {
                Include(new StoreEventRequestValidator());
                RuleFor(x => x.ProductCode).NotEmpty();
                RuleFor(x => x.Items).NotEmpty();
                // Every item is checked with the commissioning-item rules directly, with no
                // per-subtype choice.
                RuleForEach(x => x.Items).SetValidator(new CommissioningItem.CommissioningItemValidator());
                RuleForEach(x => x.Documents).NotEmpty();
            }

        }
    }
}
