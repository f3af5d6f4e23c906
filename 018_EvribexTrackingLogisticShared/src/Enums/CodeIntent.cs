namespace Evribex.Tracking.Logistic.Shared.Enums
{
    /// <summary>
    /// What a scanned code stands for.
    /// </summary>
    public enum CodeIntent
    {
        Unknown,
        Serialized,
        Unserialized,
        AggregationParent
    }
}
