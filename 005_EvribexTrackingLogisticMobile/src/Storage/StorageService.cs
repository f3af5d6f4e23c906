/*
 * Maps each storage need to a path under the app's data directory: the data, logs and config
 * folders are created on demand, and all database files sit in the data folder.
 */
using System.IO;
using Xamarin.Essentials;

namespace Evribex.Tracking.Logistic.Mobile.Storage
{
    /// <summary>
    /// Keeps the data, logs and config folders under the app's data folder.
    /// </summary>
    public class StorageService : IStorageService
    {
        /// <summary>
        /// CreateDirectory does nothing when the folder exists and returns its info, so each getter
        /// both makes sure the folder exists and returns its full path.
        /// </summary>
        private static string Folder(string name) => Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, name)).FullName;

        public string GetDataFolderPath() => Folder("data");

        public string GetLogsFolderPath() => Folder("logs");

        public string GetConfigFolderPath() => Folder("config");

        public string GetRealmPath() => Path.Combine(GetDataFolderPath(), "Briveria.realm");

        public string GetRealmStockPath() => Path.Combine(GetDataFolderPath(), "BriveriaStock.realm");

        public string GetRealmTokenPath() => Path.Combine(GetDataFolderPath(), "BriveriaToken.realm");

        public string GetDbPath() => Path.Combine(GetDataFolderPath(), "Briveria.db");

        /// <summary>
        /// A missing file reports size 0 rather than throwing.
        /// </summary>
        public long GetDatabaseSize(string path) => File.Exists(path) ? new FileInfo(path).Length : 0;

        public bool IsDatabasePresent(string path) => File.Exists(path);
    }
}
