/*
 * Request body that names one item whose aggregation content is looked up.
 */
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class AggregationContentRequest
    {
        public string ItemCode { get; set; }
    }
}
