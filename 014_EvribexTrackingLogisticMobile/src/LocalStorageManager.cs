/*
 * Manages the lifetime of the legacy SQLite database: it opens the database file into a
 * LocalStorage, and it disposes of and erases that file again. Opening goes through
 * CreateConnection, which creates any missing tables and then either upgrades an existing file's
 * version or stamps a new file with the baseline version. Erasing first disposes the in-memory
 * LocalStorage, then copies the file to a timestamped backup and deletes it; backup and delete
 * failures are only logged. Path resolution is delegated to IStorageService, which also reports
 * whether the default file exists.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile
{
    [Obsolete]
    public class LocalStorageManager
    {
        #region Private variables

        private readonly ILogger<LocalStorageManager> logger;
        private readonly IStorageService storageService;

        #endregion Private variables

        public LocalStorageManager(ILogger<LocalStorageManager> logger, IStorageService storageService)
        {
            this.logger = logger;
            this.storageService = storageService;
        }
        
        #region Public properties

        /// <summary>
        /// Set by InstantiateDatabase and cleared by DisposePreviousDatabase; null until a database
        /// has been opened.
        /// </summary>
        public LocalStorage LocalStorage { get; private set; }

        public bool IsLegacyDatabasePresentOnDevice => storageService.IsDatabasePresent(storageService.GetDbPath());

        #endregion Public properties

        #region Private methods

        private bool IsDatabasePresentOnDevice(string path) => storageService.IsDatabasePresent(path);

        #endregion Private methods

        #region Public methods

        /// <summary>
        /// The storage is disposed before the file is erased, so the open connection releases the
        /// file first. EraseDatabaseFile logs its own failures and never throws, so an exception
        /// rethrown here comes from disposal or from resolving the path.
        /// </summary>
        public void DisposePreviousDatabase()
        {
            try
            {
                if(LocalStorage != null)
                {
                    logger.LogInformation("EnrollmentProcess:DisposePreviousDatabase Disposes the Database from memory...");
                    LocalStorage.Dispose();
                    LocalStorage = default(LocalStorage);
                }

                EraseDatabaseFile(storageService.GetDbPath());
            }
            catch(Exception ex)
            {
                logger.LogError(ex, "EnrollmentProcess:DisposePreviousDatabase");
                throw;
            }
        }

        /// <summary>
        /// Writes a copy next to the original, named with the file name, an underscore, the UTC
        /// time as yyyyMMddHHmmss and the original extension. For example, app.db becomes
        /// app_&lt;timestamp&gt;.db, while a file without an extension gets none. A missing file
        /// produces no backup and no log entry.
        /// </summary>
        void CreateDatabaseBackup(string dbPath)
        {
            try
            {
                if(!System.IO.File.Exists(dbPath))
                    return;

                var appTitle = $"{System.IO.Path.GetFileNameWithoutExtension(dbPath)}" + string.Format("_{0:yyyyMMddHHmmss}", DateTime.UtcNow);
                if(System.IO.Path.GetExtension(dbPath) != string.Empty)
                    appTitle += System.IO.Path.GetExtension(dbPath);

                appTitle = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dbPath), appTitle);
                // The copy is waited for, so the backup is complete before the caller deletes
                // the original.
                System.Threading.Tasks.Task.Run(() => FileHelper.CopyFileAsync(dbPath, appTitle)).GetAwaiter().GetResult();
                logger.LogInformation($"EnrollmentProcess:CreateDatabaseBackup Created a backup of the Database on the Device :: Original database: \"{dbPath}\" => Copied to \"{appTitle}\"...");
            }
            catch(Exception ex)
            {
                // We cannot throw this exception!
                logger.LogError(ex, "EnrollmentProcess:CreateDatabaseBackup");
            }
        }

        /// <summary>
        /// The backup is attempted first, but a backup failure does not stop the deletion. The
        /// second Exists check catches a delete that returned without removing the file. Any
        /// exception is logged, not thrown, so callers carry on even if the file remains.
        /// </summary>
        void EraseDatabaseFile(string dbPath)
        {
            try
            {
                CreateDatabaseBackup(dbPath);
                logger.LogInformation("EnrollmentProcess:EraseDatabaseFile Deletes the *CURRENT VERSION OF THE* Database from the Device...");
                if(System.IO.File.Exists(dbPath))
                {
                    System.IO.File.Delete(dbPath);
                    if(System.IO.File.Exists(dbPath))
                        logger.LogInformation("EnrollmentProcess:EraseDatabaseFile Could not delete database!");
                }
                logger.LogInformation("EnrollmentProcess:EraseDatabaseFile The *CURRENT VERSION OF THE* Database was successfully removed from the Device.");

            }
            catch(Exception ex)
            {
                // We cannot throw this exception!
                logger.LogError(ex, "EnrollmentProcess:EraseDatabaseFile");
            }
        }
        
        SQLite.SQLiteConnection CreateConnection(string sqlLiteDbPath)
        {
            try
            {
                // Presence is checked before the connection is opened because the Create flag
                // makes the file exist afterwards, which would hide whether this is a new
                // database.
                bool isDatabasePresent = IsDatabasePresentOnDevice(sqlLiteDbPath);
                SQLite.SQLiteConnection connection = new SQLite.SQLiteConnection(sqlLiteDbPath, SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.FullMutex, true);

                // Tables are created before the version check, so the upgrade and the version
                // stamp run against a schema that already has every table listed in
                // CreateDatabaseTables, including DbVersion.
                CreateDatabaseTables(connection);

                // An existing file must upgrade from its stored version to the baseline or the
                // connection is refused; a newly created file is simply stamped with the baseline
                // version.
                if(isDatabasePresent)
                {
                    if(!DatabaseUpdateEngine.ExecuteDatabaseVersionUpgrade(connection, LocalStorage.DatabaseBaselineVersion, logger))
                    {
                        logger.LogError("LocalStorage:CreateConnection Mismatch between the software and the database versions!");
                        throw new Exception("Mismatch between the software and the database versions. Please install the most recent version of Briveria.");
                    }
                }
                else
                    DatabaseUpdateEngine.UpdateDatabaseVersionStamp(connection, LocalStorage.DatabaseBaselineVersion, logger);

                return connection;
            }
            catch(Exception exc)
            {
                // Every failure, including the version mismatch above, reaches the caller as this
                // exception, with the original as its inner exception.
                throw new Exception("Could not open a connection to the local database!", exc);
            }
        }

        /// <summary>
        /// Each model type stored in the legacy database needs a line here, or no table is created
        /// for it when a connection is opened.
        /// </summary>
        static void CreateDatabaseTables(SQLite.SQLiteConnection dbConnection)
        {
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Role>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.CodeFormat>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.DeviceSetting>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Device>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.BusinessEntity>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.BusinessEntityProperty>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.BusinessEntityToBusinessEntity>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.ItemTypeDescriptor>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Product>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.ProductMapping>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Item>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.ItemProperty>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Event>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.EventProperty>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.ItemToEvent>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Document>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.DocumentProperty>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.DocumentToBusinessEntity>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.DocumentToDocument>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.EventTypeDescriptor>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.DbVersion>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Notification>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.BlackListedItem>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.DocumentQuantity>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.User>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Template>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.SsccCode>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.TransmissionStatus>();
            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.ApplicationData>();

            dbConnection.CreateTable<Evribex.Tracking.Logistic.Mobile.Model.Feature>();
        }

        /// <summary>
        /// Opens the database at the storage service's default path and replaces LocalStorage with
        /// a wrapper around the new connection; failures surface as the wrapped exception from
        /// CreateConnection.
        /// </summary>
        public void InstantiateDatabase()
        {
            this.LocalStorage = new LocalStorage(CreateConnection(storageService.GetDbPath()), logger);
        }

        public void InstantiateDatabase(string sqlLiteDbPath)
        {
            this.LocalStorage = new LocalStorage(CreateConnection(sqlLiteDbPath), logger);
        }

        #endregion Public methods
    }
}
