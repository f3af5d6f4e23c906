namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// An item of a dispatch advice as the server sends it: the same fields as an aggregation's item.
    /// </summary>
    public class HDispatchItem : HAggItem
    {
    }
}
