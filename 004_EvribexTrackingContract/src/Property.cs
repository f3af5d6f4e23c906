namespace Evribex.Tracking.Contract
{
    using System.Text.Json.Serialization;
    using FluentValidation;
    using Newtonsoft.Json;

    /// <summary>
    /// Key-value pair attached to a request; both parts must be present when a property is sent.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Gets or sets the key.
        /// A key that is used to refer to the property locally
        /// </summary>
        [JsonProperty("key")]
        [JsonPropertyName("key")]
        public string Key { get; set; } = null;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [JsonProperty("value")]
        [JsonPropertyName("value")]
        public string Value { get; set; } = null;

        public class PropertyValidator : AbstractValidator<Property>
        {
            public PropertyValidator()
            {
                // An empty string passes here, since NotNull rejects only null; values may run to
                // 1000 characters, keys to 255.
                RuleFor(x => x.Key).NotNull().MaximumLength(255);
                RuleFor(x => x.Value).NotNull().MaximumLength(1000);
            }

        }
    }
}
