/*
 * Holds small event headers: a general one with id, update date text and child count, and a
 * preparation one that compares by value.
 */
using System;

namespace Evribex.Tracking.Repository.Transmission.Messages.Mobile
{
    public class EventHeader
    {
        public long EventId { get; set; }

        public string LastUpdateDate { get; set; }

        public int ChildrenCount { get; set; }
    }

    public class PreparationEventHeader : IEquatable<PreparationEventHeader>
    {
        public long EventId { get; set; }

        public long DocumentId { get; set; }

        public long? TrackingDocumentId { get; set; }

        public Boolean Equals(PreparationEventHeader other)
        {
            // All three ids must match, and two null TrackingDocumentId values count as equal.
            return (other.EventId.Equals(this.EventId) && other.DocumentId.Equals(this.DocumentId) && other.TrackingDocumentId.Equals(TrackingDocumentId));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same three ids as Equals. For example, ids 1, 2 and null give
                // (1*397 ^ 2)*397 ^ 0 = 399*397 = 158403. The unchecked block lets larger values
                // wrap instead of throwing.
                return (EventId.GetHashCode() * 397 ^ DocumentId.GetHashCode()) * 397 ^ TrackingDocumentId.GetHashCode();
            }
        }
    }
}
