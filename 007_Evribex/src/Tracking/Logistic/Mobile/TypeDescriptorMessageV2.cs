/*
 * Holds the lists of item type and event type descriptors; either list may be null.
 */
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class TypeDescriptorMessageV2
    {
        public List<HItemTypeDescriptor> ItemTypes { get; set; }

        public List<HEventTypeDescriptor> EventTypes { get; set; }
    }
}
