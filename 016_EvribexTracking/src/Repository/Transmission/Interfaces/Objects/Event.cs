/*
 * Describes a single tracking event: source system, uid, type and action, time, coordinates, extra
 * properties and an optional user id.
 */
using System;
using System.Runtime.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class Event
    {
        /// <summary>
        /// Only DataMember names are set in this class, so its JSON property names depend on the
        /// serializer options.
        /// </summary>
        [DataMember(Name = "systemCode", Order = 1)]
        [MaxLength(50)]
        public string SystemCode { get; set; }

        [DataMember(Name = "eventUid", Order = 2)]
        [MaxLength(40)]
        public string EventUid { get; set; }

        [DataMember(Name = "eventType", Order = 3)]
        [ValidEventType]
        public string EventType { get; set; }

        [DataMember(Name = "eventAction", Order = 4)]
        public string EventAction { get; set; }

        [DataMember(Name = "eventDateTime", Order = 5)]
        public DateTimeOffset EventDateTime { get; set; }

        [DataMember(Name = "coordinates", Order = 6)]
        public Coordinates Coordinates { get; set; }

        [DataMember(Name = "properties", Order = 7)]
        public Properties[] Properties { get; set; }

        /// <summary>
        /// Nullable, so an event with no user leaves it null; the wire name is all lower case,
        /// userid.
        /// </summary>
        [DataMember(Name = "userid", Order = 8)]
        public int? UserId { get; set; }
    }
}
