/*
 * A Realm-persisted tracking event keyed by EventUid, holding its items, properties, document
 * link, location, sync state and tracking flags.
 */
using System;
using System.Collections.Generic;
using Realms;


namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class REvent : RealmObject, ICanBeOrphaned
    {
        [PrimaryKey]
        public string EventUid { get; set; }
        public string EventType { get; set; }
        public DateTimeOffset EventDateTimeUtc { get; set; }
        public DateTimeOffset? LastUpdateDate { get; set; }
        public byte SyncState { get; set; }
        public bool PartiallyTracked { get; set; }
        public bool Finalized { get; set; }
        public bool EventPreparation { get; set; }
        public bool DispatchAdviceTrack { get; set; }
        public bool ProductTrack { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public float? Accuracy { get; set; }
        public int? UserId { get; set; }
        /// <summary>
        /// Get-only Realm list. CascadeDeleteExtensions follows it only when its element type is a
        /// RealmObject implementing ICanBeOrphaned.
        /// </summary>
        public IList<RItem> Items { get; }
        public RDocument Document { get; set; }
        /// <summary>
        /// Computed from Document and not stored; it is null when no document is linked.
        /// </summary>
        public string DocumentUid => Document?.DocumentUid;
        public int? DeviceId { get; set; }
        public int? ExternalSystemId { get; set; }
        public IList<RProperty> Properties { get; }
        public RTransmissionStatus TransmissionStatus { get; set; }
        /// <summary>
        /// Realm does not persist this value, so it exists only on the in-memory instance.
        /// </summary>
        [Ignored]
        public long ServerEventId { get; set; }

        /// <summary>
        /// Always true, so a checked cascade delete removes every still-valid event it reaches.
        /// </summary>
        public bool Orphaned => true;

        public override string ToString()
        {
            return $"# DocumentId: {DocumentUid} # EventUid: {EventUid} # EventType: {EventType}";
        }
    }
}
