/*
 * Abstract base for document requests whose product list may be left out; its nested validator
 * only pulls in the base document rules and adds none for Products.
 */
using System.Collections.Generic;
using FluentValidation;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    public abstract class StoreDocumentOptionalProductRequest : StoreDocumentRequest
    {
        /// <summary>
        /// Both attributes map the "products" key, so Newtonsoft.Json and System.Text.Json read and
        /// write it the same way.
        /// </summary>
        [JsonProperty("products")]
        [JsonPropertyName("products")]
        public List<Product> Products { get; set; } = null;

        public class StoreDocumentOptionalProductRequestValidator : AbstractValidator<StoreDocumentOptionalProductRequest>
        {
            public StoreDocumentOptionalProductRequestValidator()
            {
                Include(new StoreDocumentValidator());
            }
        }
    }
}
