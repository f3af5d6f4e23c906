namespace Evribex.Tracking.Logistic.Mobile.UI
{
    /// <summary>
    /// Order of the refresh timer's callbacks: lower values run first.
    /// </summary>
    public enum RefreshPriority
    {
        VeryHigh = 0,
        Normal = 10,
    }
}
