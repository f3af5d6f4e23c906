/*
 * Batch of stock movements plus a Next object with since time, skip and HasMore.
 */
using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class HSomeStockMovements
    {
        public List<HBasicStockMovement> Movements { get; set; }
        public Next More { get; set; }

        public class Next
        {
            public DateTimeOffset Since { get; set; }
            /// <summary>
            /// Nullable, so a batch can come with no skip value.
            /// </summary>
            public int? Skip { get; set; }
            public bool HasMore { get; set; }
        }
    }
}
