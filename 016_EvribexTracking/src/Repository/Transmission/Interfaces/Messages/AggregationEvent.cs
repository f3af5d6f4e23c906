/*
 * Scan event that links a required parent item to its child items. Deserializing without a
 * parentItem element throws. ResolvedItems has no Order, so the data contract serializer writes it
 * before parentItem and items.
 */
using Evribex.Tracking.Logistic.Items.Resolution;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public class AggregationEvent : ScanEvent
    {
        [DataMember(Name = "parentItem", Order = 7, IsRequired = true)]
        public ItemBase ParentItem { get; set; }

        [DataMember(Name = "items", Order = 8)]
        public ItemBase[] Items { get; set; }

        /// <summary>
        /// Detailed version of the Items property.
        /// </summary>
        [DataMember(Name = "resolvedItems", IsRequired = false)]
        public ResolvedItem[] ResolvedItems { get; set; }
    }
}
