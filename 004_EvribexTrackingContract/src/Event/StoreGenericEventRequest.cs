/*
 * Defines the request for recording a generic tracking event and the FluentValidation rules
 * applied to it. The validator first includes the base request rules. It then requires a real
 * event timestamp and a non-empty item list, and checks optional nested objects only when they are
 * present. Items are validated according to their runtime subtype through a shared polymorphic
 * configuration, while business entities and document keys are checked one entry at a time.
 * EventType and the obsolete ScanningLocation have no rules here, so any value, including null,
 * passes.
 */
using FluentValidation;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Event
{
    #region StoreGenericEventRequest

    /// <summary>
    /// Request interface for recording generic event
    /// </summary>
    public class StoreGenericEventRequest : BaseRequest
    {
        /// <summary>
        /// Event timestamp.
        /// </summary>
        /// <example>2020-01-30T11:48:08.361Z</example>
        [JsonProperty("eventDateTime")]
        [JsonPropertyName("eventDateTime")]
        public DateTimeOffset EventDateTime { get; set; }

        /// <summary>
        /// Geographic coordinates of the event.
        /// </summary>
        [JsonProperty("coordinates")]
        [JsonPropertyName("coordinates")]
        public Coordinates Coordinates { get; set; }

        /// <summary>
        /// Scanning point where the event occurred.
        /// </summary>
        [Obsolete("Moved in businessEntities")]
        [JsonProperty("scanningLocation")]
        [JsonPropertyName("scanningLocation")]
        public BusinessEntityCore ScanningLocation { get; set; } = null;

        /// <summary>
        /// Type of the event.
        /// </summary>
        [JsonProperty("eventType")]
        [JsonPropertyName("eventType")]
        public string EventType { get; set; }

        /// <summary>
        /// An array of keys of documents related to event. Document must exist.
        /// </summary>
        /// <example>["a65830109b0640b0930fb797fbbd954e"]</example>
        [JsonProperty("documents")]
        [JsonPropertyName("documents")]
        public List<string> Documents { get; set; }

        /// <summary>
        /// List of business entities.
        /// </summary>
        [JsonProperty("businessEntities")]
        [JsonPropertyName("businessEntities")]
        public List<BusinessEntityRel> BusinessEntities { get; set; }

        /// <summary>
        /// Scanning point.
        /// </summary>
        [JsonProperty("scanningPoint")]
        [JsonPropertyName("scanningPoint")]
        public ScanningPoint ScanningPoint { get; set; } = null;

        /// <summary>
        /// List of scanned or moved items.
        /// </summary>
        [JsonProperty("items")]
        [JsonPropertyName("items")]
        public List<Item> Items { get; set; } = null;

        public class StoreGenericEventRequestValidator : AbstractValidator<StoreGenericEventRequest>
        {
            /// <summary>
            /// Maps each runtime Item subtype to its own validator. It is public and static so the
            /// same registrations can be reused. An item of any unregistered type gets no subtype
            /// rules from this step.
            /// </summary>
            public static readonly System.Action<FluentValidation.Validators.PolymorphicValidator<StoreGenericEventRequest, Item>> ValidatorItemConfiguration =
                validator =>
                {
                    validator
                    .Add<QuantityItem>(new QuantityItem.QuantityItemValidator())
                    .Add<SerializedItem>(new SerializedItem.SerializedItemValidator())
                    .Add<CommissioningItem>(new CommissioningItem.CommissioningItemValidator());
                };

            public StoreGenericEventRequestValidator()
            {
                // The base request rules are included first, so their errors come before the
                // event-specific ones.
                Include(new BaseRequest.BaseRequestValidator());

                // EventDateTime is not nullable, so NotNull always passes. The NotEqual check is
                // what catches an omitted eventDateTime, which deserializes to
                // default(DateTimeOffset), 0001-01-01T00:00:00+00:00.
                RuleFor(x => x.EventDateTime).NotNull().NotEqual(default(DateTimeOffset));

                // With no NotNull rule, scanningPoint is optional, and its nested validator runs
                // only on a value that is present.
                RuleFor(x => x.ScanningPoint)
                    .SetValidator(new ScanningPoint.ScanningPointValidator());

                // Coordinates are optional in the same way; the coordinate rules apply only when
                // coordinates are sent.
                RuleFor(x => x.Coordinates)
                    .SetValidator(new Coordinates.CoordinatesValidator());

                // At least one item is required, so a null or empty items list fails.
                RuleFor(x => x.Items).NotEmpty();

                // Each item is sent to the validator registered for its runtime type; for example,
                // a SerializedItem entry runs the SerializedItemValidator rules.
                RuleForEach(x => x.Items).SetInheritanceValidator(ValidatorItemConfiguration);

                // BusinessEntities is optional, and only the entries that are supplied are
                // checked.
                RuleForEach(x => x.BusinessEntities).SetValidator(new BusinessEntityRel.BusinessEntityRelValidator());

                // Each document key that is supplied must be non-empty, but the list itself is not
                // required.
                RuleForEach(x => x.Documents).NotEmpty();
            }
        }
    }

    #endregion
}
