/*
 * Describes business entities for the tracking contract, serialized under the same camelCase names
 * by both Newtonsoft.Json and System.Text.Json. Each class nests a FluentValidation validator. The
 * two derived validators Include the core rules and then add their own, so both subtypes are also
 * checked for keys, name, country and properties.
 */
using System.Collections.Generic;
using FluentValidation;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.ComplexType
{
    /// <summary>
    /// A business entity identified by its keys (e.g. urn:evribex:be:sc:{SystemCode}.{Code}) with its address.
    /// </summary>
    public class BusinessEntityCore
    {
        [JsonProperty("keys")]
        [JsonPropertyName("keys")]
        public List<string> Keys { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("address1")]
        [JsonPropertyName("address1")]
        public string Address1 { get; set; }

        [JsonProperty("zip")]
        [JsonPropertyName("zip")]
        public string Zip { get; set; }

        [JsonProperty("city")]
        [JsonPropertyName("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        [JsonPropertyName("country")]
        public string Country { get; set; }

        [JsonProperty("properties")]
        [JsonPropertyName("properties")]
        public List<Property> Properties { get; set; }

        public class BusinessEntityCoreValidator : AbstractValidator<BusinessEntityCore>
        {
            public BusinessEntityCoreValidator()
            {
                // At least one key identifies the entity.
                RuleFor(x => x.Keys).NotEmpty();
                // Each key must be non-empty and at most 255 characters long. The rule above
                // rejects a null or empty list.
                RuleForEach(x => x.Keys).NotEmpty().MaximumLength(255);
                RuleFor(x => x.Name).MaximumLength(255);
                // Country takes at most 3 characters, and null passes because MaximumLength
                // ignores null values.
                RuleFor(x => x.Country).MaximumLength(3);
                // Each property is checked by Property.PropertyValidator; a null Properties list
                // passes.
                RuleForEach(x => x.Properties).SetValidator(new Property.PropertyValidator());
            }
        }
    }

    /// <summary>
    /// A business entity in a relation to the event or document (stockowner, soldto, destination, scanninglocation).
    /// </summary>
    public class BusinessEntityRel : BusinessEntityCore
    {
        [JsonProperty("relation")]
        [JsonPropertyName("relation")]
        public string Relation { get; set; }

        public class BusinessEntityRelValidator : AbstractValidator<BusinessEntityRel>
        {
            public BusinessEntityRelValidator()
            {
                // Include applies the core rules to this same object, so error property names
                // match those of a plain core entity.
                Include(new BusinessEntityCoreValidator());
                // Unlike a core entity, a related entity must name its relation.
                RuleFor(x => x.Relation).NotEmpty().MaximumLength(255);
            }
        }
    }

    /// <summary>
    /// A business entity of a financial document, with its tax number.
    /// </summary>
    public class BusinessEntityWithTax : BusinessEntityCore
    {
        [JsonProperty("taxNumber")]
        [JsonPropertyName("taxNumber")]
        public string TaxNumber { get; set; }

        public class BusinessEntityWithTaxValidator : AbstractValidator<BusinessEntityWithTax>
        {
            public BusinessEntityWithTaxValidator()
            {
                Include(new BusinessEntityCoreValidator());
                RuleFor(x => x.TaxNumber).MaximumLength(255);
            }
        }
    }
}
