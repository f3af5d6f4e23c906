using FluentValidation;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;

namespace Evribex.Tracking.Contract
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    using TransmissionUid = System.String;
    using Comment = System.String;
    using Key = System.String;
    /// <summary>
    /// Base for every request contract: carries the transmission id, free-text comment, grouped
    /// properties and the key, with each field serialized under the same camelCase name by both
    /// Newtonsoft.Json and System.Text.Json.
    /// </summary>
    public abstract class BaseRequest
    {
        /// <summary>
        /// Represents the unique identifier of the transmission, used for transmission integrity processes using Merkle Tree structure. This ID should be maintained globally.
        /// </summary>
        [JsonProperty("transmissionUid")]
        [JsonPropertyName("transmissionUid")]
        public string TransmissionUid { get; set; }
        /// <summary>
        /// Gets or sets the comment associated with the object.
        /// Used to store some additional information to the data fields as the name, or other description.
        /// Example "Transaction ID123"
        /// </summary>
        [JsonProperty("comment")]
        [JsonPropertyName("comment")]
        public string Comment { get; set; }
        /// <summary>
        /// Gets or sets a list of properties. Used as the private attributes for the grouped object. Attributes can relate only with composite object. The attributes of that group isn't one-to-one related in any way with the group objects. 
        /// An example of the object with the private properties could be the import items, which are grouped in one pallet. The attribute which describes the entire pallet can represent, for example, the information about the responsible operator, time or location. 
        /// Private properties are included in the hash calculation for object integrity check. In order to prevent further modifications, public key should be provided.
        /// </summary>
        [JsonProperty("properties")]
        [JsonPropertyName("properties")]
        public List<Property> Properties { get; set; }
        /// <summary>
        /// Gets or sets the key - Base64 encoded DER.
        /// ECDSA key message
        /// </summary>
        [JsonProperty("key")]
        [JsonPropertyName("key")]
        public virtual Key Key { get; set; } = null;

        /// <summary>
        /// Shared rules for every request; derived validators pull these in through Include rather
        /// than repeating them.
        /// </summary>
        public class BaseRequestValidator : AbstractValidator<BaseRequest>
        {
            public BaseRequestValidator()
            {
                RuleFor(x => x.TransmissionUid).MaximumLength(255);
                // The key is the only base field that must be present: null, empty or whitespace
                // fails, and so does a string longer than 255 characters.
                RuleFor(x => x.Key).NotEmpty().MaximumLength(255);
                RuleFor(x => x.Comment).MaximumLength(255);
                // Each property entry is checked by its own validator; a null list passes, because
                // RuleForEach yields no elements to check.
                RuleForEach(x => x.Properties).SetValidator(new Property.PropertyValidator());
            }

        }
    }
}
