/*
 * Realm-persisted logistics document keyed by a GUID string, holding flags, properties, quantities
 * and business entities, with links to related documents and events. Backlink queries resolve
 * reverse relationships: the documents that list this one as related, and the events that point to
 * it. Members marked Ignored are computed or held in memory and are never stored.
 */
using MongoDB.Bson;
using PropertyChanged;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    public class RDocument : RealmObject
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string as its default primary key.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        public string DocumentUid { get; set; } = Guid.NewGuid().ToString();

        [Indexed]
        [DoNotNotify]
        public string DocumentNumber { get; set; }

        [Indexed]
        [DoNotNotify]
        public string DocumentType { get; set; }

        [DoNotNotify]
        public string Reference { get; set; }        

        [DoNotNotify]
        public bool OverTracked { get; set; }
        
        [DoNotNotify]
        public bool FullyTracked { get; set; }
        
        [DoNotNotify]
        public bool CreatedOnMobile { get; set; }

        [DoNotNotify]
        public bool EventPreparation { get; set; }

        [DoNotNotify]
        public bool OrderInfoCancelled { get; set; }

        [DoNotNotify]
        public bool DispatchAdviceTrack { get; set; }
        
        [Indexed]
        [DoNotNotify]
        public DateTimeOffset CreationDateTimeUtc { get; set; }

        [DoNotNotify]
        [Indexed]
        public string SystemCode { get; set; }

        [DoNotNotify]
        public bool IsSynchronized { get; set; }

        [DoNotNotify]
        public string EventPreparationDocumentUid { get; set; }

        public IList<RProperty> Properties { get; }
        public IList<RDocQuantity> Quantities { get; }
        public IList<RBusinessEntity> BusinessEntities { get; }
        
        /// <summary>
        /// Holds every document whose RelatedDocuments list contains this one.
        /// </summary>
        [Backlink(nameof(Model.RDocument.RelatedDocuments))]
        public IQueryable<RDocument> DependantDocument { get; }
        
        /// <summary>
        /// Computed on each read from the backlink: true once any linking document has type
        /// "DeliveryNote".
        /// </summary>
        [Ignored]
        public bool Consumed => DependantDocument.Any(d => d.DocumentType == "DeliveryNote");
        
        public IList<RDocument> RelatedDocuments { get; }
        
        /// <summary>
        /// Holds every REvent whose Document property points to this document.
        /// </summary>
        [Backlink(nameof(Model.REvent.Document))]
        public IQueryable<REvent> LocalEvents { get; }
        
        public override string ToString()
        {
            return $"{DocumentReference}";
        }
        /// <summary>
        /// Reference "R1" with number "N7" gives "R1 - N7"; an empty Reference with a null number
        /// gives "UNDEFINED".
        /// </summary>
        [Ignored]
        public string DocumentReference => string.IsNullOrEmpty(Reference) ? DocumentNumber ?? "UNDEFINED" : Reference + " - " + DocumentNumber;

        /// <summary>
        /// Held only in memory, so its contents are lost when the object is reloaded from Realm.
        /// </summary>
        [Ignored]
        public List<RDocument> ReferencedDocuments { get; } = new List<RDocument>();

        [DoNotNotify]
        public bool IsImplicitDisaggregationDocument { get; set; }

        /// <summary>
        /// Not persisted, so a value set here is lost when the object is reloaded.
        /// </summary>
        [Ignored]
        public DocumentTrackingType2 TrackingType { get; set; }
    }
}
