namespace Evribex.Tracking.Logistic.Shared.Enums
{
    /// <summary>
    /// How an item is transmitted: by its serial code, by quantity, or as an aggregation parent.
    /// </summary>
    public enum TransmissionItemType
    {
        Unknown,
        Serialized,
        Quantity,
        AggregationParent
    }
}
