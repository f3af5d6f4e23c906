/*
 * Describes a delivery note request and the validator that checks it. Both Newtonsoft.Json and
 * System.Text.Json serialize it under the same camelCase names. Every scalar field of the note is
 * nullable, so a field left out of the JSON stays null, and the validator's NotNull rules turn
 * that omission into a validation error instead of a silent default value. The validator adds its
 * own rules to those of StoreDocumentOptionalProductRequestValidator. It checks every nested
 * business entity against the BusinessEntityCore rules.
 */
using FluentValidation;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    #region StoreDeliveryNoteRequest
    /// <summary>
    /// Document of internal logistic, DML, or other delivery note.
    /// </summary>
    public class StoreDeliveryNoteRequest : StoreDocumentOptionalProductRequest
    {
        /// <summary>
        /// Document timestamp.
        /// </summary>
        [JsonProperty("deliveryNoteDateTime")]
        [JsonPropertyName("deliveryNoteDateTime")]
        public DateTimeOffset? DeliveryNoteDateTime { get; set; }

        /// <summary>
        /// Document number.
        /// </summary>
        /// <example>0054217</example>
        [JsonProperty("deliveryNoteNumber")]
        [JsonPropertyName("deliveryNoteNumber")]
        public string DeliveryNoteNumber { get; set; } = null;

        /// <summary>
        /// Expected delivery timestamp.
        /// </summary>
        [JsonProperty("expectedDeliveryDateTime")]
        [JsonPropertyName("expectedDeliveryDateTime")]
        public DateTimeOffset? ExpectedDeliveryDateTime { get; set; }

        /// <summary>
        /// Is the delivery to an internal warehouse belonging to the organization that owns the merchandise? 
        /// </summary>
        [JsonProperty("isInternalTransaction")]
        [JsonPropertyName("isInternalTransaction")]
        public bool? IsInternalTransaction { get; set; }

        /// <summary>
        /// Was the document issued by the document's supplier organization? 
        /// </summary>
        [JsonProperty("isOriginalCustomerDocument")]
        [JsonPropertyName("isOriginalCustomerDocument")]
        public bool? IsOriginalCustomerDocument { get; set; }

        /// <summary>
        /// Organization owning goods.
        /// </summary>
        [JsonProperty("stockOwner")]
        [JsonPropertyName("stockOwner")]
        public BusinessEntityCore StockOwner { get; set; } = null;

        /// <summary>
        /// Sold to.
        /// </summary>
        [JsonProperty("soldTo")]
        [JsonPropertyName("soldTo")]
        public BusinessEntityWithTax SoldTo { get; set; } = null;

        /// <summary>
        /// Delivery locations.
        /// </summary>
        [JsonProperty("destinations")]
        [JsonPropertyName("destinations")]
        public List<BusinessEntityCore> Destinations { get; set; } = null;

        /// <summary>
        /// Scanning point where the event occurred.
        /// </summary>
        [JsonProperty("scanningLocation")]
        [JsonPropertyName("scanningLocation")]
        public BusinessEntityCore ScanningLocation { get; set; } = null;

        public class StoreDeliveryNotesRequestValidator : AbstractValidator<StoreDeliveryNoteRequest>
        {
            public StoreDeliveryNotesRequestValidator()
            {
                Include(new StoreDocumentOptionalProductRequestValidator());

                // The timestamp is nullable, so this NotNull rule is what makes it mandatory.
                RuleFor(x => x.DeliveryNoteDateTime).NotNull();
                // NotEmpty rejects null, empty and whitespace-only numbers. MaximumLength counts
                // characters, so a 255-character number passes and a 256-character one fails.
                RuleFor(x => x.DeliveryNoteNumber).NotEmpty().MaximumLength(255);
                RuleFor(x => x.ExpectedDeliveryDateTime).NotNull();
                // Both flags are nullable bools, so false is a valid answer and only a missing
                // value fails.
                RuleFor(x => x.IsInternalTransaction).NotNull();
                RuleFor(x => x.IsOriginalCustomerDocument).NotNull();

                // NotNull reports a missing owner, and the nested BusinessEntityCore rules check
                // the owner's contents when it is present.
                RuleFor(x => x.StockOwner)
                    .NotNull()
                    .SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());

                // SoldTo must be present and is checked against the BusinessEntityCore rules.
                RuleFor(x => x.SoldTo)
                    .NotNull()
                    .SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());

                // NotEmpty fails both a missing list and a list with zero entries, so at least one
                // delivery location is required.
                RuleFor(x => x.Destinations)
                    .NotEmpty();

                // Each destination must be non-null and pass the BusinessEntityCore rules. For a
                // list such as [valid, null], the error is reported against the second element.
                RuleForEach(x => x.Destinations)
                    .NotNull()
                    .SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());

                // The scanning location is mandatory and is validated like the other entities.
                RuleFor(x => x.ScanningLocation)
                    .NotNull()
                    .SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());
            }
        }
    }
    #endregion
}
