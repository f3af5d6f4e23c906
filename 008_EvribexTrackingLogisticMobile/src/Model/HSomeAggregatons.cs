/*
 * Batch of aggregation events plus the state that travels with it in More.
 */
using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class HSomeAggregatons
    {
        public List<HAggEvent> Events { get; set; }
        public Next More { get; set; }

        /// <summary>
        /// Holds a since time, a first-sync flag, the last event id and a HasMore flag.
        /// </summary>
        public class Next
        {
            public DateTimeOffset Since { get; set; }
            public bool FirstSync { get; set; }
            public long LastEventId { get; set; }
            public bool HasMore { get; set; }
        }
    }
}
