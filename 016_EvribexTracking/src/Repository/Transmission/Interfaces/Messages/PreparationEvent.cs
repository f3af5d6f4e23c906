/*
 * Transmission event that adds tracked items and a last update time. LastUpdateDateTime is a
 * non-nullable DateTimeOffset, so it is always written, defaulting to DateTimeOffset.MinValue.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public class PreparationEvent : TransmissionEvent
    {
        [DataMember(Name = "trackedItems")]
        public ItemBase[] TrackedItems { get; set; }

        [DataMember(Name = "lastUpdateDateTime")]
        public DateTimeOffset LastUpdateDateTime { get; set; }
    }
}
