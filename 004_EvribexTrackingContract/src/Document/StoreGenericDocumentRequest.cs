/*
 * Generic stored-document request that adds a document number, type, creation time and linked
 * business entities to a required products list. Its validator includes
 * StoreDocumentProductRequestValidator, which in turn includes StoreDocumentValidator, so one
 * validation pass checks the base, product and generic rules.
 */
using System;
using System.Collections.Generic;
using FluentValidation;
using Evribex.Tracking.Contract.ComplexType;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    public class StoreGenericDocumentRequest : StoreDocumentProductRequest
    {
        [JsonProperty("documentCreationDateTime")]
        [JsonPropertyName("documentCreationDateTime")]
        public DateTimeOffset? DocumentCreationDateTime { get; set; }

        [JsonProperty("documentNumber")]
        [JsonPropertyName("documentNumber")]
        public string DocumentNumber { get; set; } = null;

        [JsonProperty("documentType")]
        [JsonPropertyName("documentType")]
        public string DocumentType { get; set; } = null;

        [JsonProperty("businessEntities")]
        [JsonPropertyName("businessEntities")]
        public List<BusinessEntityRel> BusinessEntities { get; set; } = null;

        public class StoreGenericDocumentRequestValidator : AbstractValidator<StoreGenericDocumentRequest>
        {
            public StoreGenericDocumentRequestValidator()
            {
                Include(new StoreDocumentProductRequestValidator());
                // The timestamp is nullable, so a missing value stays null and is rejected here.
                RuleFor(x => x.DocumentCreationDateTime).NotNull();
                // NotEmpty rejects null, empty or whitespace text; a 256-character number fails
                // the length cap.
                RuleFor(x => x.DocumentNumber).NotEmpty().MaximumLength(255);
                RuleFor(x => x.DocumentType).NotEmpty().MaximumLength(50);
                RuleFor(x => x.BusinessEntities).NotEmpty();
                // NotNull flags null entries inside the list, and each entry is also checked by
                // the relation validator.
                RuleForEach(x => x.BusinessEntities).NotNull().SetValidator(new BusinessEntityRel.BusinessEntityRelValidator());
            }
        }
    }
}
