/*
 * Defines the fields common to stored tracking events (time, coordinates, scanning location and
 * scanning point) and a validator that layers event rules on the base request rules. The event
 * request validators include this one, so its rules run inside their validation.
 */
using FluentValidation;
using Evribex.Tracking.Contract;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using System;

namespace Evribex.Tracking.Contract.Event
{
    public abstract class StoreEventRequest : BaseRequest
    {
        /// <summary>
        /// Gets or sets the event date time.
        /// </summary>
        [JsonProperty("eventDateTime")]
        [JsonPropertyName("eventDateTime")]
        public DateTimeOffset EventDateTime { get; set; }
        /// <summary>
        /// Gets or sets the coordinates.
        /// </summary>
        [JsonProperty("coordinates")]
        [JsonPropertyName("coordinates")]
        public Coordinates Coordinates { get; set; }
        /// <summary>
        /// Gets or sets the scanning location.
        /// </summary>
        [JsonProperty("scanningLocation")]
        [JsonPropertyName("scanningLocation")]
        public BusinessEntityCore ScanningLocation { get; set; } = null;
        /// <summary>
        /// Gets or sets the scanning point.
        /// </summary>
        [JsonProperty("scanningPoint")]
        [JsonPropertyName("scanningPoint")]
        public ScanningPoint ScanningPoint { get; set; } = null;

        public class StoreEventRequestValidator : AbstractValidator<StoreEventRequest>
        {
            public StoreEventRequestValidator()
            {
                Include(new BaseRequestValidator());

                // NotNull never fails for this struct, so the NotEqual check is what rejects an
                // unset value, such as one left at default when eventDateTime is absent from the
                // JSON.
                RuleFor(x => x.EventDateTime).NotNull().NotEqual(default(DateTimeOffset));
                RuleFor(x => x.ScanningLocation).NotNull().SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());
                RuleFor(x => x.ScanningPoint).NotNull().SetValidator(new ScanningPoint.ScanningPointValidator());
                // Coordinates are optional: FluentValidation skips a child validator when the
                // property is null, so only a supplied value is checked.
                RuleFor(x => x.Coordinates).SetValidator(new Coordinates.CoordinatesValidator());
            }

            /// <summary>
            /// Adds no default rules; the validator enforces only what validationAction registers
            /// on this instance, and a null action leaves it with none.
            /// </summary>
            public StoreEventRequestValidator(Action<StoreEventRequestValidator> validationAction)
            {
                validationAction?.Invoke(this);
            }
        }
    }
}
