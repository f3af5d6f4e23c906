/*
 * Result of an aggregation content lookup for one item code.
 */
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class AggregationContentResponse
    {
        /// <summary>
        /// Found tells whether a matching aggregation event was located.
        /// </summary>
        public bool Found { get; set; }
        public string Source { get; set; }

        public HAggEvent AggEvent { get; set; }

        public string ItemCode { get; set; }
    }
}
