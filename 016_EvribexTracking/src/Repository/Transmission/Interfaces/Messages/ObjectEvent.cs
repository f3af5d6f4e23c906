/*
 * Scan event carrying scanned items, with an optional detailed copy in ResolvedItems. Neither
 * array is required. Without Order values, both are written in alphabetical order after the
 * ScanEvent members.
 */
using Evribex.Tracking.Logistic.Items.Resolution;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public class ObjectEvent : ScanEvent
    {
        [DataMember(Name = "items", IsRequired = false)]
        public ItemBase[] Items { get; set; }

        /// <summary>
        /// Detailed version of the Items property.
        /// </summary>
        [DataMember(Name = "resolvedItems", IsRequired = false)]
        public ResolvedItem[] ResolvedItems { get; set; }
    }
}
