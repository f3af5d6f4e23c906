using FluentValidation;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.ComplexType
{
    /// <summary>
    /// An item of an event; the runtime type tells which kind it is.
    /// </summary>
    [JsonPolymorphic]
    [JsonDerivedType(typeof(QuantityItem), "quantity")]
    [JsonDerivedType(typeof(SerializedItem), "serialized")]
    [JsonDerivedType(typeof(CommissioningItem), "commissioning")]
    public abstract class Item
    {
    }

    /// <summary>
    /// Unserialized goods counted by product and quantity.
    /// </summary>
    public class QuantityItem : Item
    {
        [JsonProperty("productCode")]
        [JsonPropertyName("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("quantity")]
        [JsonPropertyName("quantity")]
        public decimal Quantity { get; set; }

        public class QuantityItemValidator : AbstractValidator<QuantityItem>
        {
            public QuantityItemValidator()
            {
                RuleFor(x => x.ProductCode).NotEmpty().MaximumLength(255);
                RuleFor(x => x.Quantity).GreaterThan(0);
            }
        }
    }

    /// <summary>
    /// A serialized item identified by the code read from it.
    /// </summary>
    public class SerializedItem : Item
    {
        [JsonProperty("machineReadableCode")]
        [JsonPropertyName("machineReadableCode")]
        public string MachineReadableCode { get; set; }

        public class SerializedItemValidator : AbstractValidator<SerializedItem>
        {
            public SerializedItemValidator()
            {
                RuleFor(x => x.MachineReadableCode).NotEmpty().MaximumLength(1000);
            }
        }
    }

    /// <summary>
    /// A serialized item put into circulation, with the product it is made of.
    /// </summary>
    public class CommissioningItem : SerializedItem
    {
        [JsonProperty("productCode")]
        [JsonPropertyName("productCode")]
        public string ProductCode { get; set; }

        public class CommissioningItemValidator : AbstractValidator<CommissioningItem>
        {
            public CommissioningItemValidator()
            {
                Include(new SerializedItemValidator());
                RuleFor(x => x.ProductCode).NotEmpty().MaximumLength(255);
            }
        }
    }
}
