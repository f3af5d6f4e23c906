/*
 * Sales order request on the optional-products base, describing the order number and time, two
 * transaction flags and the parties and locations involved. Its validator adds order rules to the
 * included base rules; every property declared here except ScanningLocation is required, and each
 * of the four party or location fields is checked by the core business-entity validator.
 */
using System;
using Evribex.Tracking.Contract.ComplexType;
using FluentValidation;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    public class StoreSalesOrderRequest : StoreDocumentOptionalProductRequest
    {
        [JsonProperty("salesOrderDateTime")]
        [JsonPropertyName("salesOrderDateTime")]
        public DateTimeOffset? SalesOrderDateTime { get; set; }

        /// <summary>
        /// The flags are nullable, so an omitted value stays null and fails NotNull, while an
        /// explicit false is accepted.
        /// </summary>
        [JsonProperty("isInternalTransaction")]
        [JsonPropertyName("isInternalTransaction")]
        public bool? IsInternalTransaction { get; set; }

        [JsonProperty("isOriginalCustomerDocument")]
        [JsonPropertyName("isOriginalCustomerDocument")]
        public bool? IsOriginalCustomerDocument { get; set; }

        [JsonProperty("salesOrderNumber")]
        [JsonPropertyName("salesOrderNumber")]
        public string SalesOrderNumber { get; set; } = null;

        [JsonProperty("stockOwner")]
        [JsonPropertyName("stockOwner")]
        public BusinessEntityCore StockOwner { get; set; } = null;

        [JsonProperty("soldTo")]
        [JsonPropertyName("soldTo")]
        public BusinessEntityWithTax SoldTo { get; set; } = null;

        [JsonProperty("destination")]
        [JsonPropertyName("destination")]
        public BusinessEntityCore Destination { get; set; } = null;

        [JsonProperty("scanningLocation")]
        [JsonPropertyName("scanningLocation")]
        public BusinessEntityCore ScanningLocation { get; set; } = null;

        public class StoreSalesOrderRequestValidator : AbstractValidator<StoreSalesOrderRequest>
        {
            public StoreSalesOrderRequestValidator()
            {
                // Including the optional-products validator means a sales order with no products
                // still passes.
                Include(new StoreDocumentOptionalProductRequestValidator());
                RuleFor(x => x.SalesOrderNumber).NotEmpty().MaximumLength(255);
                RuleFor(x => x.SalesOrderDateTime).NotNull();
                RuleFor(x => x.IsInternalTransaction).NotNull();
                RuleFor(x => x.IsOriginalCustomerDocument).NotNull();
                RuleFor(x => x.StockOwner).NotNull().SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());
                RuleFor(x => x.SoldTo).NotNull().SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());
                RuleFor(x => x.Destination).NotNull().SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());
                // ScanningLocation has no NotNull, so it may be omitted; the core entity rules
                // apply only when one is supplied.
                RuleFor(x => x.ScanningLocation).SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());
            }
        }
    }
}
