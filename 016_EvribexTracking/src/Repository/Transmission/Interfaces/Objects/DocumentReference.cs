/*
 * Points at another document without carrying its content. It gives system code, uid, type, stock
 * owner by code or key, creation time and number, in data-contract order 1 to 7.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class DocumentReference : DocumentBase
    {
        [JsonPropertyName("systemCode")]
        [DataMember(Name = "systemCode", Order = 1)]
        [MaxLength(50)]
        public string SystemCode { get; set; }

        [JsonPropertyName("documentUid")]
        [DataMember(Name = "documentUid", Order = 2)]
        [MaxLength(40)]
        public string DocumentUid { get; set; }

        [JsonPropertyName("documentType")]
        [DataMember(Name = "documentType", Order = 3)]
        [ValidDocumentType]
        public string DocumentType { get; set; }

        /// <summary>
        /// The stock owner is given either by this 50-character code or, in the next member, by a
        /// 255-character key, matching the limits on BusinessEntityCode.Code and
        /// BusinessEntityKey.Key.
        /// </summary>
        [JsonPropertyName("stockOwnerCode")]
        [DataMember(Name = "stockOwnerCode", Order = 4)]
        [MaxLength(50)]
        public string StockOwnerCode { get; set; }

        [JsonPropertyName("stockOwnerKey")]
        [DataMember(Name = "stockOwnerKey", Order = 5)]
        [MaxLength(255)]
        public string StockOwnerKey { get; set; }

        /// <summary>
        /// Not nullable, so an absent creationDateTime reads as default(DateTimeOffset).
        /// </summary>
        [JsonPropertyName("creationDateTime")]
        [DataMember(Name = "creationDateTime", Order = 6)]
        public DateTimeOffset CreationDateTime { get; set; }

        [JsonPropertyName("documentNumber")]
        [DataMember(Name = "documentNumber", Order = 7)]
        [MaxLength(50)]
        public string DocumentNumber { get; set; }
    }
}
