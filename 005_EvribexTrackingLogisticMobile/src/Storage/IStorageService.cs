namespace Evribex.Tracking.Logistic.Mobile.Storage
{
    /// <summary>
    /// Where the app keeps its databases, logs and configuration.
    /// </summary>
    public interface IStorageService
    {
        string GetDataFolderPath();

        string GetLogsFolderPath();

        string GetConfigFolderPath();

        string GetRealmPath();

        string GetRealmStockPath();

        string GetRealmTokenPath();

        /// <summary>
        /// The legacy SQLite database.
        /// </summary>
        string GetDbPath();

        long GetDatabaseSize(string path);

        bool IsDatabasePresent(string path);
    }
}
