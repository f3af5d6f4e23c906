/*
 * Carries a complete document for transmission. It holds identity (key, system code, uid, number,
 * reference), type and flags, document and cancellation times, and a list of product quantities.
 * It also holds links to other documents and extra properties. Members are numbered 1 to 14 for
 * data-contract order, and each has the same fixed name for JSON.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class Document : DocumentBase
    {
        /// <summary>
        /// Unlike BusinessEntityKey.Key, this key has no MaxLength attached.
        /// </summary>
        [JsonPropertyName("key")]
        [DataMember(Name = "key", Order = 1)]
        public string Key { get; set; }

        [JsonPropertyName("systemCode")]
        [DataMember(Name = "systemCode", Order = 2)]
        [MaxLength(50)]
        public string SystemCode { get; set; }

        [JsonPropertyName("documentUid")]
        [DataMember(Name = "documentUid", Order = 3)]
        [MaxLength(40)]
        public string DocumentUid { get; set; }

        [JsonPropertyName("documentType")]
        [DataMember(Name = "documentType", Order = 4)]
        [ValidDocumentType]
        public string DocumentType { get; set; }

        [JsonPropertyName("documentFlags")]
        [DataMember(Name = "documentFlags", Order = 5)]
        public Int32 DocumentFlags { get; set; }

        /// <summary>
        /// A value type, so a missing documentDateTime reads as default(DateTimeOffset) rather than
        /// null; only the cancellation time is nullable.
        /// </summary>
        [JsonPropertyName("documentDateTime")]
        [DataMember(Name = "documentDateTime", Order = 6)]
        public DateTimeOffset DocumentDateTime { get; set; }

        [JsonPropertyName("documentNumber")]
        [DataMember(Name = "documentNumber", Order = 7)]
        [MaxLength(50)]
        public string DocumentNumber { get; set; }

        [JsonPropertyName("preparationEventType")]
        [DataMember(Name = "preparationEventType", Order = 8)]
        public string PreparationEventType { get; set; }

        [JsonPropertyName("reference")]
        [DataMember(Name = "reference", Order = 9)]
        [MaxLength(50)]
        public string Reference { get; set; }

        /// <summary>
        /// Typed as the abstract QuantityElementBase, so each entry is one of its JSON-registered
        /// subtypes, such as QuantityElement.
        /// </summary>
        [JsonPropertyName("products")]
        [DataMember(Name = "products", Order = 10)]
        public QuantityElementBase[] Products { get; set; }

        [JsonPropertyName("isInternalTransaction")]
        [DataMember(Name = "isInternalTransaction", Order = 11)]
        public bool IsInternalTransaction { get; set; }

        /// <summary>
        /// Each entry can be a full nested Document or a lighter DocumentReference, the two
        /// subtypes DocumentBase registers.
        /// </summary>
        [JsonPropertyName("relatedDocuments")]
        [DataMember(Name = "relatedDocuments", Order = 12)]
        public DocumentBase[] RelatedDocuments { get; set; }

        [JsonPropertyName("properties")]
        [DataMember(Name = "properties", Order = 13)]
        public Properties[] Properties { get; set; }

        /// <summary>
        /// Null means no cancellation time was given.
        /// </summary>
        [JsonPropertyName("cancellationDateTime")]
        [DataMember(Name = "cancellationDateTime", Order = 14)]
        public DateTimeOffset? CancellationDateTime { get; set; }
    }
}
