/*
 * Holds an event position as two single-precision floats, validated to the inclusive ranges −90 to
 * 90 for latitude and −180 to 180 for longitude. Unlike IsLocationValid, this validator accepts
 * (0, 0).
 */
using FluentValidation;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.ComplexType
{
    /// <summary>
    /// Geographic position of an event in decimal degrees.
    /// </summary>
    public class Coordinates
    {
        [JsonProperty("latitude")]
        [JsonPropertyName("latitude")]
        public float Latitude { get; set; }

        [JsonProperty("longitude")]
        [JsonPropertyName("longitude")]
        public float Longitude { get; set; }

        public class CoordinatesValidator : AbstractValidator<Coordinates>
        {
            public CoordinatesValidator()
            {
                RuleFor(x => x.Latitude).InclusiveBetween(-90f, 90f);
                RuleFor(x => x.Longitude).InclusiveBetween(-180f, 180f);
            }
        }
    }
}
