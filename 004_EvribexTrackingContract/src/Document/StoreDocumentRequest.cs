/*
 * Provides the abstract base for requests that store a document. It redeclares Key with its own
 * JSON names and adds a list of related document keys. Its validator extends the base request
 * rules.
 */
using FluentValidation;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Contract.Document
{
    #region StoreDocumentRequest

    /// <summary>
    /// More general request interface for recording of document.
    /// </summary>
    public abstract class StoreDocumentRequest : BaseRequest
    {
        /// <summary>
        /// Optional document identifier.
        /// </summary>
        [JsonProperty("key")]
        [JsonPropertyName("key")]
        public override string Key { get; set; } = null;

        /// <summary>
        /// Keys of related documents.
        /// </summary>
        /// <example>["2060c08ccac34a1191b3c187fb74888e"]</example>
        [JsonProperty("relatedDocuments")]
        [JsonPropertyName("relatedDocuments")]
        public List<string> RelatedDocuments { get; set; }

        public class StoreDocumentValidator : AbstractValidator<StoreDocumentRequest>
        {
            public StoreDocumentValidator()
            {
                Include(new BaseRequest.BaseRequestValidator());
                // Requests checked by this validator must carry a Key; a null, empty or
                // whitespace-only value fails.
                RuleFor(x => x.Key).NotEmpty();
                // The When guard lets a missing relatedDocuments list pass. When the list exists,
                // each key must be non-empty, so ["abc", ""] fails on the second entry.
                RuleForEach(x => x.RelatedDocuments).NotEmpty().When(x => x.RelatedDocuments != null);
            }
        }
    }
    #endregion
}
