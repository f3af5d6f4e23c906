/*
 * Document row of the legacy SQLite store with its related data. Properties, local events and
 * per-product quantities load, insert and delete along with the document. Business entities are
 * linked through DocumentToBusinessEntity, and other documents are linked through
 * DocumentToDocument in both directions. Members marked Ignore live only in memory.
 */
using System;
using System.Collections.Generic;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Extensions;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("Documents")]
    public class Document {
        /// <summary>
        /// SQLite assigns Id when the row is inserted.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// This is the first of four columns in the composite index Documents_UniqueKey, with
        /// DocumentType, SystemCode and CreationDateTimeUtc as parts 2 to 4. The index is not
        /// declared Unique, so repeated combinations are stored.
        /// </summary>
        [MaxLength(50)]
        [Indexed(Name = "Documents_UniqueKey", Order = 1)]
        public string DocumentNumber { get; set; }

        [MaxLength(40)]
        public string DocumentUid { get; set; }

        [MaxLength(50)]
        [Indexed(Name = "Documents_UniqueKey", Order = 2)]
        public string DocumentType { get; set; }

        [MaxLength(50)]
        public string Reference { get; set; }

        public int Flags { get; set; }

        public string PreparationEventType { get; set; }

        public int PreparationFlags { get; set; }

        [Indexed(Name = "Documents_UniqueKey", Order = 4)]
        public DateTimeOffset CreationDateTimeUtc { get; set; }

        [MaxLength(50)]
        [Indexed(Name = "Documents_UniqueKey", Order = 3)]
        public string SystemCode { get; set; }

        public long? DispatchAdviceId { get; set; }

        public bool IsSynchronized { get; set; }

        public long? EventPreparationDocumentId { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public virtual List<DocumentProperty> DocumentProperties { get; set; }

        /// <summary>
        /// Starts as an empty list, unlike the other relation lists, which stay null until they are
        /// set or loaded.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<Event> LocalEvents { get; set; } = new List<Event>();

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<DocumentQuantity> DocumentQuantities { get; set; }

        /// <summary>
        /// Linked through DocumentToBusinessEntity rows; insert is the only cascade operation
        /// declared on this link.
        /// </summary>
        [ManyToMany(typeof(DocumentToBusinessEntity), CascadeOperations = CascadeOperation.CascadeInsert)]
        public virtual List<BusinessEntity> BusinessEntities { get; set; }

        /// <summary>
        /// This document's id is matched against LinkedDocumentId; RelatedDocuments is the inverse
        /// and matches DocumentId.
        /// </summary>
        [ManyToMany(typeof(DocumentToDocument), "LinkedDocumentId", "RelatedDocuments")]
        public virtual List<Document> DependantDocument { get; set; }

        [ManyToMany(typeof(DocumentToDocument), "DocumentId", "DependantDocument")]
        public virtual List<Document> RelatedDocuments { get; set; }

        public override string ToString()
        {
            return DocumentReference;
        }

        [Ignore]
        public List<Document> ReferencedDocuments { get; set; }

        [Ignore]
        public string DocumentReference => Reference.IsNullOrEmpty() ? DocumentNumber : (Reference + " - " + DocumentNumber);

        public bool IsImplicitDisaggregationDocument { get; set; }

        [Ignore]
        public DocumentTrackingType2 TrackingType { get; set; }

        [Ignore]
        public bool FullyTracked { get; set; }
    }
}
