/*
 * Invoice request built on the optional-products base, so an invoice may be stored with or without
 * a product list. It carries amounts, currency, number, date and the two tax-bearing parties, and
 * its validator adds required-field and party checks to the inherited base rules.
 */
using System;
using Evribex.Tracking.Contract.ComplexType;
using FluentValidation;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    /// <summary>
    /// Request for storing an invoice.
    /// </summary>
    public class StoreInvoiceRequest : StoreDocumentOptionalProductRequest
    {
        [JsonProperty("invoiceDateTime")]
        [JsonPropertyName("invoiceDateTime")]
        public DateTimeOffset? InvoiceDateTime { get; set; }

        [JsonProperty("netAmount")]
        [JsonPropertyName("netAmount")]
        public decimal? NetAmount { get; set; }

        [JsonProperty("grossAmount")]
        [JsonPropertyName("grossAmount")]
        public decimal? GrossAmount { get; set; }

        [JsonProperty("invoiceNumber")]
        [JsonPropertyName("invoiceNumber")]
        public string InvoiceNumber { get; set; } = null;

        [JsonProperty("currency")]
        [JsonPropertyName("currency")]
        public string Currency { get; set; } = null;

        [JsonProperty("seller")]
        [JsonPropertyName("seller")]
        public BusinessEntityWithTax Seller { get; set; } = null;

        [JsonProperty("buyer")]
        [JsonPropertyName("buyer")]
        public BusinessEntityWithTax Buyer { get; set; } = null;

        public class StoreInvoiceRequestValidator : AbstractValidator<StoreInvoiceRequest>
        {
            public StoreInvoiceRequestValidator()
            {
                Include(new StoreDocumentOptionalProductRequestValidator());
                RuleFor(x => x.InvoiceNumber).NotEmpty().MaximumLength(255);
                RuleFor(x => x.InvoiceDateTime).NotNull();
                // Net and gross only have to be present; their sign and how they relate to each
                // other are not checked.
                RuleFor(x => x.NetAmount).NotNull();
                RuleFor(x => x.GrossAmount).NotNull();
                // NotNull plus Length(3) means exactly three characters: null, "" or "EURO" all
                // fail.
                RuleFor(x => x.Currency).NotNull().Length(3);
                // Seller and Buyer share the same rules: each must be present and pass the
                // tax-entity validator.
                RuleFor(x => x.Seller).NotNull().SetValidator(new BusinessEntityWithTax.BusinessEntityWithTaxValidator());
                RuleFor(x => x.Buyer).NotNull().SetValidator(new BusinessEntityWithTax.BusinessEntityWithTaxValidator());
            }
        }
    }
}
