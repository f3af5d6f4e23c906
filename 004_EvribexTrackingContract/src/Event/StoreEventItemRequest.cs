/*
 * Defines the shared base for events that act on a list of items, with a validator that adds item
 * rules on top of the event rules. Each item is checked by the validator registered for its
 * runtime type.
 */
using FluentValidation;
using Evribex.Tracking.Contract;
using System.Collections.Generic;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Event
{
    public abstract class StoreEventItemRequest : StoreEventRequest
    {
        /// <summary>
        /// Gets or sets the list of items.
        /// </summary>

        [JsonProperty("items")]
        [JsonPropertyName("items")]

        public List<Item> Items { get; set; } = null;

        public class StoreEventItemRequestValidator : AbstractValidator<StoreEventItemRequest>
        {
            /// <summary>
            /// Public, so other validators can reuse the same item-type mapping. An item whose type
            /// has none of these three registered gets no rules from the polymorphic validator.
            /// </summary>
            public static readonly System.Action<FluentValidation.Validators.PolymorphicValidator<StoreEventItemRequest, Item>>
                ValidatorItemConfiguration
                    = (validator) =>
                    {
                        validator.Add(new QuantityItem.QuantityItemValidator());
                        validator.Add(new SerializedItem.SerializedItemValidator());
                        validator.Add(new CommissioningItem.CommissioningItemValidator());
                    };

            public StoreEventItemRequestValidator()
            {
                Include(new StoreEventRequestValidator());
                RuleFor(x => x.Items).NotEmpty();
                RuleForEach(x => x.Items).SetInheritanceValidator(ValidatorItemConfiguration);
            }
            /// <summary>
            /// Here the event-level rules come only from validationAction, through the matching
            /// StoreEventRequestValidator constructor, while the item rules below are still added.
            /// </summary>
            public StoreEventItemRequestValidator(System.Action<StoreEventRequestValidator> validationAction)
            {
                Include(new StoreEventRequestValidator(validationAction));
                RuleFor(x => x.Items).NotEmpty();
                RuleForEach(x => x.Items).SetInheritanceValidator(ValidatorItemConfiguration);
            }
        }
    }
}
