/*
 * Payment receipt request that derives directly from StoreDocumentRequest, so unlike invoices and
 * sales orders it has no products property. It records payer, recipient, amounts, currency, number
 * and payment time, and its validator adds required-field checks to the base document rules.
 */
using System;
using Evribex.Tracking.Contract.ComplexType;
using FluentValidation;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    /// <summary>
    /// Request for storing a payment receipt.
    /// </summary>
    public class StorePaymentReceiptRequest : StoreDocumentRequest
    {
        [JsonProperty("paymentDateTime")]
        [JsonPropertyName("paymentDateTime")]
        public DateTimeOffset? PaymentDateTime { get; set; }

        [JsonProperty("netAmount")]
        [JsonPropertyName("netAmount")]
        public decimal? NetAmount { get; set; }

        [JsonProperty("grossAmount")]
        [JsonPropertyName("grossAmount")]
        public decimal? GrossAmount { get; set; }

        [JsonProperty("paymentReceiptNumber")]
        [JsonPropertyName("paymentReceiptNumber")]
        public string PaymentReceiptNumber { get; set; } = null;

        [JsonProperty("currency")]
        [JsonPropertyName("currency")]
        public string Currency { get; set; } = null;

        [JsonProperty("recipient")]
        [JsonPropertyName("recipient")]
        public BusinessEntityWithTax Recipient { get; set; } = null;

        [JsonProperty("payer")]
        [JsonPropertyName("payer")]
        public BusinessEntityWithTax Payer { get; set; } = null;

        public class StorePaymentReceiptRequestValidator : AbstractValidator<StorePaymentReceiptRequest>
        {
            public StorePaymentReceiptRequestValidator()
            {
                Include(new StoreDocumentValidator());
                RuleFor(x => x.PaymentReceiptNumber).NotEmpty().MaximumLength(255);
                RuleFor(x => x.PaymentDateTime).NotNull();
                RuleFor(x => x.NetAmount).NotNull();
                RuleFor(x => x.GrossAmount).NotNull();
                // Length(3) requires exactly three characters, so "US" or "USDX" fails, and
                // NotNull catches a null value.
                RuleFor(x => x.Currency).NotNull().Length(3);
                // Payer and Recipient must both be present, and each must pass the tax-entity
                // validator.
                RuleFor(x => x.Payer).NotNull().SetValidator(new BusinessEntityWithTax.BusinessEntityWithTaxValidator());
                RuleFor(x => x.Recipient).NotNull().SetValidator(new BusinessEntityWithTax.BusinessEntityWithTaxValidator());
                // RelatedDocuments is inherited from the base request; here it must hold at least
                // one entry, so a receipt with a null or empty list is rejected.
                RuleFor(x => x.RelatedDocuments).NotEmpty();
            }
        }
    }
}
