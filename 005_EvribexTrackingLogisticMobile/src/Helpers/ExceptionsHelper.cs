using Serilog;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    /// <summary>
    /// Writes the app's categorised diagnostic lines to the log.
    /// </summary>
    public class ExceptionsHelper
    {
        private static readonly ExceptionsHelper instance = new ExceptionsHelper();

        public static ExceptionsHelper GetInstance() => instance;

        public void LogCategoryToScanInformation(string message, string category)
        {
            Log.Information("[{Category}] {Message}", category, message);
        }
    }
}
