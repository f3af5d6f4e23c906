/*
 * Describes a dispatch advice request with its sender, receiver, related business entities and
 * scanning location, together with its validator. The validator adds its rules to those of
 * StoreDocumentProductRequestValidator. It requires the advice timestamp, number, sender, receiver
 * and scanning location. Business entities are checked only when some are supplied.
 */
using FluentValidation;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    #region StoreDispatchAdviceRequest
    /// <summary>
    /// Request for recording of a dispatch advice.
    /// </summary>
    public class StoreDispatchAdviceRequest : StoreDocumentProductRequest
    {
        /// <summary>
        /// Document timestamp.
        /// </summary>
        [JsonProperty("dispatchAdviceDateTime")]
        [JsonPropertyName("dispatchAdviceDateTime")]
        public DateTimeOffset? DispatchAdviceDateTime { get; set; }

        /// <summary>
        /// Document number.
        /// </summary>
        /// <example>201906185,201906186</example>
        [JsonProperty("dispatchAdviceNumber")]
        [JsonPropertyName("dispatchAdviceNumber")]
        public string DispatchAdviceNumber { get; set; } = null;

        /// <summary>
        /// Document issuer.
        /// </summary>
        [JsonProperty("sender")]
        [JsonPropertyName("sender")]
        public BusinessEntityCore Sender { get; set; } = null;

        /// <summary>
        /// Document recipient.
        /// </summary>
        [JsonProperty("receiver")]
        [JsonPropertyName("receiver")]
        public BusinessEntityCore Receiver { get; set; } = null;

        /// <summary>
        /// List of business entities.
        /// </summary>
        [JsonProperty("businessEntities")]
        [JsonPropertyName("businessEntities")]
        public List<BusinessEntityRel> BusinessEntities { get; set; }

        /// <summary>
        /// Scanning point where the event occurred.
        /// </summary>
        [JsonProperty("scanningLocation")]
        [JsonPropertyName("scanningLocation")]
        public BusinessEntityCore ScanningLocation { get; set; } = null;

        public class StoreDispatchAdviceRequestValidator : AbstractValidator<StoreDispatchAdviceRequest>
        {
            public StoreDispatchAdviceRequestValidator()
            {
                Include(new StoreDocumentProductRequestValidator());

                // The timestamp is nullable, so NotNull is what makes it mandatory, and an omitted
                // field fails validation.
                RuleFor(x => x.DispatchAdviceDateTime).NotNull();
                // The length limit applies to the whole string. For a comma-separated value like
                // the documented example, every number and separator counts toward the 255
                // characters.
                RuleFor(x => x.DispatchAdviceNumber).NotEmpty().MaximumLength(255);

                // Sender and receiver are both required, and both are checked against the
                // BusinessEntityCore rules.
                RuleFor(x => x.Sender)
                    .NotNull()
                    .SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());

                RuleFor(x => x.Receiver)
                    .NotNull()
                    .SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());

                // No rule requires BusinessEntities, so a missing or empty list passes. Each entry
                // that is supplied must satisfy the BusinessEntityRel rules.
                RuleForEach(x => x.BusinessEntities)
                    .SetValidator(new BusinessEntityRel.BusinessEntityRelValidator());

                // ScanningLocation is mandatory here, whereas StoreGenericEventRequest applies no
                // rule to it.
                RuleFor(x => x.ScanningLocation)
                    .NotNull()
                    .SetValidator(new BusinessEntityCore.BusinessEntityCoreValidator());
            }
        }
    }
    #endregion
}
