/*
 * Declares the request for an aggregation event, where a parent item packs a list of child items,
 * and its validator. Validation runs the shared event rules, then requires a parent and a
 * non-empty child list, and checks the parent and each child with the validator for its runtime
 * item type.
 */
using FluentValidation;
using Evribex.Tracking.Contract;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using Evribex.Tracking.Contract.ComplexType;

namespace Evribex.Tracking.Contract.Event
{
    /// <summary>
    /// This event allows user to save information about aggregation (packing) of a set of items.
    /// </summary>

    public class StoreAggregationEventRequest : StoreEventRequest
    {
        /// <summary>
        /// Gets or sets the parent item.
        /// </summary>
        [JsonProperty("parentItem")]
        [JsonPropertyName("parentItem")]

        public Item ParentItem { get; set; } = null;
        /// <summary>
        /// Gets or sets the list of child items.
        /// </summary>
        [JsonProperty("items")]
        [JsonPropertyName("items")]
        public List<Item> Items { get; set; } = null;

        public class StoreAggregationEventRequestValidator : AbstractValidator<StoreAggregationEventRequest>
        {
            /// <summary>
            /// Maps each concrete item type to its validator; the polymorphic validator picks the
            /// one matching an item's runtime type, so a QuantityItem is checked only by
            /// QuantityItemValidator.
            /// </summary>
            private static readonly
                System.Action<FluentValidation.Validators.PolymorphicValidator<StoreAggregationEventRequest, Item>>
                ValidatorItemConfiguration
                    = (validator) =>
                    {
                        validator.Add(new QuantityItem.QuantityItemValidator());
                        validator.Add(new SerializedItem.SerializedItemValidator());
                        validator.Add(new CommissioningItem.CommissioningItemValidator());
                    };

            public StoreAggregationEventRequestValidator()
            {
                // Pulls in the event time, scanning location, scanning point, coordinates and base
                // request rules.
                Include(new StoreEventRequestValidator());
                RuleFor(x => x.ParentItem).NotNull().SetInheritanceValidator(ValidatorItemConfiguration);
                RuleFor(x => x.Items).NotEmpty();
                RuleForEach(x => x.Items).SetInheritanceValidator(ValidatorItemConfiguration);
            }
        }
    }
}
