namespace Evribex.Tracking.Logistic.Shared.Enums
{
    /// <summary>
    /// Where the resolution of an item came from.
    /// </summary>
    public enum ResolutionSource
    {
        Unknown,
        Code,
        ProductMaster,
        Server
    }
}
