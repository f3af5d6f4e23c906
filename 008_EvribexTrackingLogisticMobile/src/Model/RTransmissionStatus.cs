/*
 * Stores one transmission event per EventUid in the Realm database, alongside its server-side ids,
 * document link, status and timestamps. Change notification is turned off for every stored
 * property.
 */
using System;
using Realms;
using PropertyChanged;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    public class RTransmissionStatus : RealmObject, ICanBeOrphaned
    {
        [PrimaryKey]
        [DoNotNotify]
        public string EventUid { get; set; } //Bizim Uid ve Bizim Uid
        [DoNotNotify]
        public string TransmissionId { get; set; } //Server Id
        [DoNotNotify]
        public string TransmissionTargetId { get; set; } 
        /// <summary>
        /// Indexed for fast lookup by document. It is not a key, so several records may share one
        /// DocumentUid.
        /// </summary>
        [Indexed]
        [DoNotNotify]
        public string DocumentUid { get; set; } 
        [DoNotNotify]
        public int? Status { get; set; }
        [DoNotNotify]
        public string AcknowledgeCode { get; set; }
        [DoNotNotify]
        public bool IsRecallable { get; set; }
        [DoNotNotify]
        public DateTimeOffset RecordDate { get; set; }
        [DoNotNotify]
        public DateTimeOffset LastUpdateDate { get; set; }
        [DoNotNotify]
        public DateTimeOffset LastUpdateDateOnDevice { get; set; }

        /// <summary>
        /// Always true for every instance. Realm does not persist a getter-only property like this
        /// one.
        /// </summary>
        public bool Orphaned => true;
    }
}
