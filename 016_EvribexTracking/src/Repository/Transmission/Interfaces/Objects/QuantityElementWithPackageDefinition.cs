/*
 * Quantity element that adds a description, a unit type, properties and per-unit-type packaging.
 * The PackageDefinition array is serialized as "productAttributesPerUnitTypes" under both
 * serializers, so that key must stay the same in both attributes.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class QuantityElementWithPackageDefinition : QuantityElement
    {
        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "unitType")]
        public string UnitType { get; set; }

        [DataMember(Name = "productAttributesPerUnitTypes")]
        [JsonPropertyName("productAttributesPerUnitTypes")]
        public PackageDefinition[] PackageDefinition { get; set; }

        [DataMember(Name = "properties")]
        public Properties[] Properties { get; set; }
    }
}
