/*
 * Categories of log entries; ScanningInput is the only one.
 */
namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    public enum LogCategory
    {
        ScanningInput,
    }
}
