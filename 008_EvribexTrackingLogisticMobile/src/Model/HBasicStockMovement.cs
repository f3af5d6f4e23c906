/*
 * One stock movement record for a code, with a signed change and two timestamps.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class HBasicStockMovement
    {
        public string Code { get; set; }
        public string MiniSgtin { get; set; }
        /// <summary>
        /// An sbyte, so the change is limited to -128 through 127.
        /// </summary>
        public sbyte Delta { get; set; }
        public DateTimeOffset LastUpdateDate { get; set; }
        public DateTimeOffset LastEventDate { get; set; }
    }
}
