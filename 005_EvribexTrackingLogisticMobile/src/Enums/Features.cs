namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    /// <summary>
    /// Device features (RFeature names) the app checks.
    /// </summary>
    public enum Features
    {
        CanManageSsccInBatchMode,
        CanScanSsccQRCodes,
    }
}
