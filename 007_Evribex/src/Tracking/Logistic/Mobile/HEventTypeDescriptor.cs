/*
 * Data shapes for an event type description and its named properties, carried in
 * TypeDescriptorMessageV2 next to the item types.
 */
using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class HEventTypeDescriptor
    {
        public byte EventTypeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int StockQuantitiesDelta { get; set; }
        public DateTimeOffset LastUpdateDate { get; set; }
        public bool CanBeFlagged { get; set; }
        public byte ScannerArea { get; set; }
        /// <summary>
        /// This list has no initializer, so it is null unless assigned.
        /// </summary>
        public List<HEventTypeDescriptorProperty> Properties { get; set; }
    }

    public class HEventTypeDescriptorProperty
    {
        public byte EventTypeId { get; set; }
        /// <summary>
        /// These string members start as empty strings rather than null.
        /// </summary>
        public string Legislation { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }
}
