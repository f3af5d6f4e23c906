/*
 * A document's product line, serialized under the same camelCase names by both JSON libraries. Its
 * validator requires a product code of 1 to 255 characters and a positive quantity.
 */
using FluentValidation;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.ComplexType
{
    /// <summary>
    /// A product line of a document.
    /// </summary>
    public class Product
    {
        [JsonProperty("productCode")]
        [JsonPropertyName("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("gtin")]
        [JsonPropertyName("gtin")]
        public string Gtin { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonProperty("quantity")]
        [JsonPropertyName("quantity")]
        public decimal Quantity { get; set; }

        public class ProductValidator : AbstractValidator<Product>
        {
            public ProductValidator()
            {
                RuleFor(x => x.ProductCode).NotEmpty().MaximumLength(255);
                // Because Quantity is a decimal, a fractional amount such as 0.5 passes, while 0
                // and negative values fail.
                RuleFor(x => x.Quantity).GreaterThan(0);
            }
        }
    }
}
