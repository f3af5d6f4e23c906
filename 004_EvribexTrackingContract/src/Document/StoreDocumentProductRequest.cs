/*
 * Abstract base for document requests that must carry products: its validator adds a required
 * products list and per-item product checks to the base document rules.
 */
using System.Collections.Generic;
using FluentValidation;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    public abstract class StoreDocumentProductRequest : StoreDocumentRequest
    {
        [JsonProperty("products")]
        [JsonPropertyName("products")]
        public List<Product> Products { get; set; } = null;

        public class StoreDocumentProductRequestValidator : AbstractValidator<StoreDocumentProductRequest>
        {
            public StoreDocumentProductRequestValidator()
            {
                Include(new StoreDocumentValidator());
                // NotEmpty fails for a null list and for one with zero items, so at least one
                // product is required.
                RuleFor(x => x.Products).NotEmpty();
                RuleForEach(x => x.Products).SetValidator(new Product.ProductValidator());
            }
        }
    }
}
