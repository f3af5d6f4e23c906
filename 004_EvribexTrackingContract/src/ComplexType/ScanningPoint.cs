/*
 * Carries the scanning point's code under the JSON name "code" for both Newtonsoft and
 * System.Text.Json, with a nested FluentValidation validator for it.
 */
using FluentValidation;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.ComplexType
{
    /// <summary>
    /// The device or station where an event was scanned.
    /// </summary>
    public class ScanningPoint
    {
        [JsonProperty("code")]
        [JsonPropertyName("code")]
        public string Code { get; set; }

        public class ScanningPointValidator : AbstractValidator<ScanningPoint>
        {
            public ScanningPointValidator()
            {
                // NotEmpty rejects null, empty and whitespace-only codes; a 256-character code
                // fails the length rule.
                RuleFor(x => x.Code).NotEmpty().MaximumLength(255);
            }
        }
    }
}
