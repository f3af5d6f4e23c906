using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.Storage.Extensions;
using Microsoft.Extensions.Logging;
using Serilog;
using SQLite;
using Xamarin.Forms;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// This class is responsible for checking and upgrading the local SQLite database.
    /// In your app, you should use this class only in the Launch page.
    /// </summary>
    [Obsolete]
    public static class DatabaseUpdateEngine
    {
        /// <summary>
        /// By default, this class expects migration script files (.sql) to be embedded as resources inside this assembly.
        /// Here we have the standard name template to find the files.
        /// </summary>
        public const string ResourceScriptNameTemplate = "Evribex.Tracking.Logistic.Mobile.Storage.MigrationScripts.db_migration_script_{0}-{1}.sql";

        /// <summary>
        /// Actions run after the SQL script of the step whose ToVersion they name. Several entries
        /// may share a step; they run in array order, so DecryptBusinessEntitiesNames runs before
        /// EncryptUsers for 12 to 13.
        /// </summary>
        private static readonly DataMigrationAction[] _dataMigrationActions =
        {
            new DataMigrationAction
            {
                // A null FromVersion would match any step ending at ToVersion; every entry here
                // sets it explicitly.
                FromVersion = 3,
                ToVersion = 4,
                Action = EncryptExistingBusinessEntities
            },
            new DataMigrationAction
            {
                FromVersion = 4,
                ToVersion = 5,
                Action = PatchDocumentNumber
            },
            new DataMigrationAction
            {
                FromVersion = 5,
                ToVersion = 6,
                Action = dbConnection => { AddNewEvents(dbConnection); return; }
            },
            new DataMigrationAction
            {
                FromVersion = 12,
                ToVersion = 13,
                Action = DecryptBusinessEntitiesNames
            },
            new DataMigrationAction
            {
                FromVersion = 12,
                ToVersion = 13,
                Action = EncryptUsers
            },
            new DataMigrationAction
            {
                FromVersion = 14,
                ToVersion = 15,
                Action = ClearBusinessEntitiesData
            },
            new DataMigrationAction
            {
                FromVersion = 17,
                ToVersion = 18,
                Action = dbConnection => { Set2DOnlyAsDefaultValue(dbConnection); return; }
            },
            new DataMigrationAction
            {
                FromVersion = 22,
                ToVersion = 23,
                Action = dbConnection => LocalStorage.ForceSynchronization(dbConnection, false)
            },
            new DataMigrationAction
            {
                FromVersion = 23,
                ToVersion = 24,
                Action = dbConnection => { CreateProductModel(dbConnection); return; }
            },
            new DataMigrationAction
            {
                FromVersion = 25,
                ToVersion = 26,
                Action = dbConnection => { DeleteLogFiles(dbConnection); return; }
            },
            new DataMigrationAction
            {
                FromVersion = 26,
                ToVersion = 27,
                Action = dbConnection => { RefreshUserPINs(dbConnection); return; }
            },
            new DataMigrationAction
            {
                FromVersion = 27,
                ToVersion = 28,
                Action = dbConnection => { PatchDocumentInvalidCharacters(dbConnection); return; }
            },

        };

        /// <summary>
        /// This function checks the current database version. Controlled by the DbVersion tables and returns this value.
        /// </summary>
        /// <param name="dbc">Current SQLite connection to be used.</param>
        /// <param name="log">Logger connection.</param>
        public static int CheckCurrentDatabaseVersion(SQLiteConnection dbc, ILogger log)
        {
            // Zero means "no version recorded", so an empty or fresh database replays every
            // migration from 0.
            var result = 0;

            try
            {
                // Versions are appended, never overwritten, so the highest Current row is the live
                // version.
                var qry = "SELECT * FROM DbVersion ORDER BY current DESC";
                var dbVersion = dbc.Query<DbVersion>(qry).FirstOrDefault();
                if (dbVersion != null)
                {
                    result = dbVersion.Current;
                }
            }
            catch (Exception)
            {
                //Nothing to do here. We understand that this error occured because the table doesn't exist. So, version is 0.
            }

            // Both a missing table and an empty table end up logged here as version 0.
            log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(CheckCurrentDatabaseVersion) + $"DatabaseUpdateEngine: Max version of the database found: {result}");
            return result;
        }

        /// <summary>
        /// Search and extract the migration script to be executed by this application version.
        /// </summary>
        /// <param name="fromVersion">Current database version.</param>
        /// <param name="toVersion">Desired database version.</param>
        /// <param name="log">Logger connection.</param>
        public static string GetMigrationScriptFromResources(int fromVersion, int toVersion, ILogger log)
        {
            var assembly = typeof(DatabaseUpdateEngine).GetTypeInfo().Assembly;
            // For example, 22 and 23 give "...db_migration_script_22-23.sql"; the numbers are not
            // zero padded.
            var scriptResourceName = string.Format(ResourceScriptNameTemplate, fromVersion, toVersion);
            using (var stream = assembly.GetManifestResourceStream(scriptResourceName))
            {
                if (stream != null)
                {
                    log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(GetMigrationScriptFromResources) + $"DatabaseUpdateEngine: Found script \"{scriptResourceName}\" to execute.");
                    using (var streamReader = new StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
            // A missing resource is not an error; the step then runs only its data actions, if it
            // has any.
            return string.Empty;
        }

        /// <summary>
        /// Executes all migration script commands.
        /// An <see cref="Exception"/> will be throw if any execution fail.
        /// </summary>
        /// <param name="dbConnection">Current SQLite connection to be used.</param>
        /// <param name="fromVersion">Current database version.</param>
        /// <param name="toVersion">Desired database version.</param>
        /// <param name="log">Logger connection.</param>
        public static bool ExecuteMigrationScript(SQLiteConnection dbConnection, int fromVersion, int toVersion, ILogger log)
        {
            try
            {
                log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteMigrationScript) + $"DatabaseUpdateEngine: Going to execute migration scripts from version {fromVersion} to {toVersion}...");

                var scriptText = GetMigrationScriptFromResources(fromVersion, toVersion, log);
                // With no script the step still counts as successful, so version stamps can
                // advance through steps that have only C# actions or nothing at all.
                if (string.IsNullOrWhiteSpace(scriptText))
                {
                    return true; //There is no SQL migration script to be executed.
                }

                var commandsToExecute = LoadScriptCommandsToExecute(scriptText, log);

                for (var i = 0; i < commandsToExecute.Length; i++)
                {
                    // Only whole comment fragments are skipped. A comment after SQL on the same
                    // line stays in the command, and block comments spanning several lines are
                    // only dropped on their first line.
                    if (commandsToExecute[i] != string.Empty && !commandsToExecute[i].StartsWith("--") && !commandsToExecute[i].StartsWith("/*"))
                    {
                        ExecuteScriptCommand(dbConnection, commandsToExecute[i], log);
                    }
                }

                log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteMigrationScript) + $"DatabaseUpdateEngine: Migration script from version {fromVersion} to {toVersion} executed successfully.");
                return true;
            }
            catch (Exception ex)
            {
                log?.LogError(ex, nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteMigrationScript) + " DatabaseUpdateEngine: Error executing migration script");
                throw new Exception("Error executing migration script!", ex);
            }

        }

        /// <summary>
        /// Executes a single migration script command, a SQL command.
        /// An <see cref="Exception"/> will be throw if it fails.
        /// </summary>
        /// <param name="dbConnection">Current SQLite connection to be used.</param>
        /// <param name="sqlQueryToExecute">The SQL command text to execute.</param>
        /// <param name="log">Logger connection.</param>
        public static void ExecuteScriptCommand(SQLiteConnection dbConnection, string sqlQueryToExecute, ILogger log)
        {
            try
            {
                // Each fragment runs and is committed on its own, so a failure partway leaves the
                // earlier commands applied while the version stamp stays behind.
                dbConnection.CreateCommand(sqlQueryToExecute).ExecuteNonQuery();
                dbConnection.Commit();
            }
            catch (Exception ex)
            {
                log?.LogError(ex, nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteScriptCommand) + $" Error executing SQL command \"{sqlQueryToExecute}\"!");
                throw;
            }
        }

        /// <summary>
        /// Update the database version. It is controlled by the DbVersion tables.
        /// An <see cref="Exception"/> will be throw if update fails.
        /// </summary>
        /// <param name="dbConnection">Current SQLite connection to be used.</param>
        /// <param name="toVersion">Desired database version.</param>
        /// <param name="log">Logger connection.</param>
        public static void UpdateDatabaseVersionStamp(SQLiteConnection dbConnection, int toVersion, ILogger log)
        {
            try
            {
                // Creates the table on the first upgrade from version 0, where the script may not
                // have created it yet.
                dbConnection.CreateTable<DbVersion>();
                var versionStamp = new DbVersion
                {
                    Current = toVersion,
                    CreatedDate = DateTime.UtcNow
                };

                dbConnection.Insert(versionStamp);
                dbConnection.Commit();
                log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(UpdateDatabaseVersionStamp) + $"DatabaseUpdateEngine: New database version logged: {toVersion}");
            }
            catch (Exception ex)
            {
                log?.LogError(ex, nameof(DatabaseUpdateEngine) + ":" + nameof(UpdateDatabaseVersionStamp) + " DatabaseUpdateEngine: Error registering database version");
                throw new Exception("Error registering database version!", ex);
            }
        }

        /// <summary>
        /// Translates the migration script text into an array of commands to be executed.
        /// An <see cref="Exception"/> will be throw if it fails.
        /// </summary>
        /// <param name="sqlScript">Migration script text to be executed.</param>
        /// <param name="log">Logger connection.</param>
        public static string[] LoadScriptCommandsToExecute(string sqlScript, ILogger log)
        {
            try
            {
                // Splits on line breaks as well as on semicolons, so every SQL statement in a
                // script must fit on one line. Semicolons inside string literals would also split
                // the statement.
                var result = (from s
                             in sqlScript.Split(new[] { "\r\n", "\n", ";" }, StringSplitOptions.None)
                              where !string.IsNullOrEmpty(s.Trim())
                              select s.Trim()).ToArray();

                log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(LoadScriptCommandsToExecute) + " DatabaseUpdateEngine: Commands extracted from the script.");
                return result;
            }
            catch (Exception ex)
            {
                log?.LogError(ex, nameof(DatabaseUpdateEngine) + ":" + nameof(LoadScriptCommandsToExecute) + " DatabaseUpdateEngine: Error getting the scripts to execute!");

                throw new Exception("Error getting the scripts to execute!", ex);
            }
        }

        /// <summary>
        /// This function must be called after upgrade the database (execute migrations scripts).
        /// It updates the Database to the current version in the softwareRequiredVersion.
        /// </summary>
        /// <param name="dbConnection">Local database connection.</param>
        /// <param name="softwareRequiredVersion">The expected database version.</param>
        /// <param name="log">Logger connection.</param>
        /// <returns>True = Success, False = Fail</returns>
        public static bool ExecuteDatabaseVersionUpgrade(SQLiteConnection dbConnection, int softwareRequiredVersion, ILogger log)
        {
            try
            {
                var dbCurrentVersion = CheckCurrentDatabaseVersion(dbConnection, log);
                if (dbCurrentVersion < softwareRequiredVersion)
                {
                    log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteDatabaseVersionUpgrade) + $"DatabaseUpdateEngine: Current local database version is \"{dbCurrentVersion}\" and required version is \"{softwareRequiredVersion}\" . Database will be updated...");

                    // Steps run strictly one version at a time. For example, going from 22 to 24
                    // runs 22-23 and then 23-24, and each step is stamped before the next one
                    // starts.
                    for (var i = dbCurrentVersion; i < softwareRequiredVersion; i++)
                    {
                        // The script runs before the data actions, so actions can depend on the
                        // schema changes the script makes.
                        var success = ExecuteMigrationScript(dbConnection, i, i + 1, log);
                        var migrationStepSucceeded = ExecuteMigrationsActions(dbConnection, i, log);

                        if (success && migrationStepSucceeded)
                        {
                            UpdateDatabaseVersionStamp(dbConnection, i + 1, log);
                            // This message always reports the full range, even after a single
                            // intermediate step.
                            log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteDatabaseVersionUpgrade) + $"DatabaseUpdateEngine: Current local database has been successfully updated from version {dbCurrentVersion} to {softwareRequiredVersion}.");
                        }
                        else
                        {
                            log?.LogWarning(nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteDatabaseVersionUpgrade) + $"DatabaseUpdateEngine: Current local database update has STOPPED from {i} to {i + 1}.");
                            return false;
                        }
                    }
                }
                else
                {
                    log?.LogInformation(nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteDatabaseVersionUpgrade) + $"DatabaseUpdateEngine: Current local database version is \"{dbCurrentVersion}\" and required version is \"{softwareRequiredVersion}\" . Database is up-to-date.");

                    // A database newer than the software requires counts as a failure, although
                    // nothing is changed.
                    if (dbCurrentVersion > softwareRequiredVersion) //Back-end error. It is trying enforce the app version to an older, below than current.
                    {
                        return false; //This is not acceptable. App has to be updated. If this is a front-end fault, then CheckCurrentDatabaseVersion is out of hand. 
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                log?.LogError(ex, nameof(DatabaseUpdateEngine) + ":" + nameof(ExecuteDatabaseVersionUpgrade) + " DatabaseUpdateEngine: Error executing the database upgrade!");
                throw new Exception("Error executing the database upgrade!", ex);
            }
        }

        /// <summary>
        /// Takes the step's starting version; the actions matched are the ones targeting the next
        /// version. Exceptions from actions propagate; the method never returns false on its own.
        /// </summary>
        private static bool ExecuteMigrationsActions(SQLiteConnection dbConnection, int executeScriptVersion, ILogger log)
        {
            var executableActions = _dataMigrationActions
                .Where(a => (!a.FromVersion.HasValue || a.FromVersion.Value == executeScriptVersion)
                            && a.ToVersion == executeScriptVersion + 1)
                .ToList();

            foreach (var action in executableActions)
            {
                action.Action(dbConnection);
                log?.LogInformation($"{nameof(DatabaseUpdateEngine)}:{nameof(ExecuteDatabaseVersionUpgrade)} DatabaseUpdateEngine: MigrationAction executed successfully (version {executeScriptVersion} to {executeScriptVersion + 1}).");
            }

            return true;
        }

        private class DataMigrationAction
        {
            public int? FromVersion { get; set; }

            public int ToVersion { get; set; }

            public Action<SQLiteConnection> Action { get; set; }
        }

        /// <summary>
        /// Meant to be executed after migration from 3 to 4
        /// </summary>
        private static void EncryptExistingBusinessEntities(SQLiteConnection dbConnection)
        {
            // The whole table is loaded before updating, so updates do not change rows that are
            // still being enumerated.
            var beList = dbConnection.Table<BusinessEntity>().ToList();

            foreach (var be in beList)
            {
                dbConnection.Update(be.AsEncrypted());
            }
        }

        /// <summary>
        /// Meant to be executed after migration from 4 to 5
        /// </summary>
        private static void PatchDocumentNumber(SQLiteConnection dbConnection)
        {
            // Only exact empty strings are matched; null document numbers are left as they are.
            var emptyNumberDocuments = dbConnection.Table<Document>().Where(d => d.DocumentNumber == "");

            foreach (var document in emptyNumberDocuments)
            {
                // A GUID gives each document a unique non-empty number.
                document.DocumentNumber = Guid.NewGuid().ToString();
                dbConnection.Update(document);
            }
        }

        /// <summary>
        /// Meant to be executed after migration from 12 to 13
        /// </summary>
        private static void DecryptBusinessEntitiesNames(SQLiteConnection dbConnection)
        {
            // Only the Name column is decrypted; the other encrypted fields keep their values.
            var beList = dbConnection
                .Table<BusinessEntity>()
                .Select(beDec => beDec.AsDecrypted(nameof(BusinessEntity.Name)))
                .ToList();

            dbConnection.UpdateAll(beList);
        }

        /// <summary>
        /// Meant to be executed after migration from 14 to 15
        /// </summary>
        private static void ClearBusinessEntitiesData(SQLiteConnection dbConnection)
        {
            var beList = dbConnection.Table<BusinessEntity>().ToList();

            foreach (var be in beList)
            {
                be.Address1 = null;
                be.Address2 = null;
                be.Zip = null;
                be.City = null;
                be.IsoCountryCode = null;
                be.Gln = null;
            }

            dbConnection.UpdateAll(beList);
        }

        /// <summary>
        /// Meant to be executed after migration from 12 to 13
        /// </summary>
        [Obsolete]
        private static void EncryptUsers(SQLiteConnection dbConnection)
        {
            var userList = dbConnection.Table<User>().Select(u => u.AsEncrypted()).ToList();
            dbConnection.UpdateAll(userList);
        }

        /// <summary>
        /// Meant to be executed after migration from 5 to 6
        /// </summary>
        private static void AddNewEvents(SQLiteConnection dbConnection)
        {
            Log.Information("DatabaseUpdateEngine:AddNewEvents AddNewEvents started");

            // Sets every event type to scanner area 1 before the deletion below, which removes ids
            // 18 to 99.
            foreach (EventTypeDescriptor eventType in dbConnection.Table<EventTypeDescriptor>())
            {
                eventType.ScannerArea = 1;
                dbConnection.Update(eventType);
            }

            dbConnection.Execute("DELETE FROM EventTypeDescriptors WHERE EventTypeId > 17 AND EventTypeId < 100");
            Log.Information("DatabaseUpdateEngine:AddNewEvents delete new eventtypes done");

            // Clearing the last sync date makes the next synchronization fetch all event types
            // again.
            dbConnection.Execute("UPDATE Devices SET LastServerEventTypeDate = null");

            Log.Information("DatabaseUpdateEngine:AddNewEvents ended");
        }

        private static void Set2DOnlyAsDefaultValue(SQLiteConnection dbConnection)
        {
            // This resolves through the Xamarin.Forms DependencyService, so it needs Forms to be
            // initialized when the migration runs. It changes app settings, not the database.
            var applicationSettingsService = DependencyService.Resolve<IAppSettingsManager>();
            applicationSettingsService.AddOrUpdateSetting("Enable1DSymbology", false.ToString());
            applicationSettingsService.SaveSettings();
        }

        /// <summary>
        /// Creates the product table and forces a refresh synchronization.
        /// </summary>
        private static void CreateProductModel(SQLiteConnection dbConnection)
        {
            dbConnection.CreateTable<Product>();
            // A new table starts empty, so a full synchronization is forced to fill it.
            LocalStorage.ForceSynchronization(dbConnection, true);
        }

        /// <summary>
        /// Deletes the session log files.
        /// </summary>
        private static void DeleteLogFiles(SQLiteConnection dbConnection)
        {
            var storageManager = DependencyService.Resolve<IStorageService>();
            try
            {
                // A missing folder is skipped. Errors are logged and swallowed so that the upgrade
                // step still succeeds.
                if (Directory.Exists(storageManager.GetLogsFolderPath()))
                {
                    FileHelper.DeleteFiles(storageManager.GetLogsFolderPath(), "Session_????-??-?? ??-??-??.txt", 0);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{nameof(DatabaseUpdateEngine)}:{nameof(DeleteLogFiles)} error");
            }
        }

        /// <summary>
        /// Replaces characters in Documents, which are not in a whitelist of allowed ASN characters.
        /// Only if document was not synchronized.
        /// </summary>
        private static void PatchDocumentInvalidCharacters(SQLiteConnection dbConnection)
        {
            // Synchronized documents are left unchanged, to avoid diverging from the server copy.
            foreach (Document document in dbConnection.Table<Document>().Where(d => d.IsSynchronized == false))
            {
                if (document.DocumentNumber != null && !System.Text.RegularExpressions.Regex.Match(document.DocumentNumber, "^[/A-Za-z0-9_ ()-]*$").Success)
                {
                    // Each run of disallowed characters collapses into a single hyphen; for
                    // example, "A#$B" becomes "A-B".
                    document.DocumentNumber = System.Text.RegularExpressions.Regex.Replace(document.DocumentNumber, "[^/A-Za-z0-9_ ()-]+", "-");
                    dbConnection.Update(document);
                }
            }
        }

        /// <summary>
        /// Reinitializes the users cache.
        /// As a result, after navigation to the login page, all users will be downloaded again from the server.
        /// It may be useful if a user PIN was modified in the backend.
        /// </summary>
        private static void RefreshUserPINs(SQLiteConnection dbConnection)
        {
            // The sync date is reset together with the user deletion, so the next sync reloads all
            // users.
            dbConnection.Execute("UPDATE Devices SET LastUserSynchDate = NULL");
            dbConnection.Execute("DELETE FROM Users");
        }

    }
}
