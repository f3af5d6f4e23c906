/*
 * Models one aggregation or disaggregation event that links a parent item to its child items at a
 * given time, and lists the item codes involved.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class HAggEvent
    {
        public bool IsAggregation { get; set; }

        /// <summary>
        /// Derived from IsAggregation, so it is left out of Newtonsoft JSON and only IsAggregation
        /// travels.
        /// </summary>
        [JsonIgnore]
        public bool IsDisaggregation => !IsAggregation;

        public DateTimeOffset EventDateTimeUtc { get; set; }
        public HAggItem Parent { get; set; }
        public List<HAggItem> Children { get; set; }

        /// <summary>
        /// Lazily yields the parent code first, then each child code; Parent must be set. For
        /// parent "A" with children "B" and "C" it yields A, B, C.
        /// </summary>
        internal IEnumerable<string> GetAllItemCodes()
        {
            yield return Parent.ItemCode;
            // A null Children list yields only the parent code.
            if (Children != null)
            {
                foreach (var item in Children)
                {
                    yield return item.ItemCode;
                }
            }
        }
    }
}
