/*
 * StorageException wraps local-storage failures and supplies a default message when only the inner
 * exception is given. FileHelper copies a file asynchronously and deletes old database files from
 * the data folder, resolved through the Xamarin.Forms DependencyService. CleanUpRealmBackups and
 * the obsolete CleanUpDatabaseBackups only choose file name patterns. DeleteFiles removes each
 * match older than the given number of days, logging each file and continuing when one fails.
 */
using Serilog;
using System;
using System.IO;
using System.Threading.Tasks;

using Evribex.Tracking.Logistic.Mobile.Storage;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class StorageException : Exception
    {
        const string innerExceptionMessage = "Error interacting with the Local Storage";

        public StorageException()
        {
        }

        public StorageException(string message) : base(message)
        {
        }

        public StorageException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used when only the cause is known; the message then comes from the constant above.
        /// </summary>
        public StorageException(Exception inner) : base(innerExceptionMessage, inner)
        {
        }
    }

    public static class FileHelper
    {
        public static async Task CopyFileAsync(string sourceFilePath, string destinationFilePath)
        {
            try
            {
                // A missing source is skipped without error and leaves the destination as it was.
                // ReadWrite sharing lets a file still open for writing elsewhere be read.
                if(File.Exists(sourceFilePath))                
                using (var sourceStream = File.Open(sourceFilePath,FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var destinationStream = File.Create(destinationFilePath))
                {
                    await sourceStream.CopyToAsync(destinationStream);
                }                    
            }
            catch (FileNotFoundException)
            {
                // A source that disappears between the existence check and the open is ignored the
                // same way.
                return;
            }
            catch (Exception)
            {
                throw;
            }
        }

        [Obsolete]
        public static void CleanUpDatabaseBackups(int keepDBMaxDays)
        {
            var storageService = DependencyService.Resolve<IStorageService>();
            try
            {
                if (Directory.Exists(storageService.GetDataFolderPath()))
                {
                    DeleteFiles(storageService.GetDataFolderPath(), "Briveria_*.db", keepDBMaxDays);
                    DeleteFiles(storageService.GetDataFolderPath(), "Briveria.Stock_*.db", keepDBMaxDays);
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void CleanUpRealmBackups(int keepDBMaxDays)
        {
            var storageService = DependencyService.Resolve<IStorageService>();
            // Nothing is deleted when the data folder does not exist.
            if (Directory.Exists(storageService.GetDataFolderPath()))
            {
                // Each store has its own database, lock and note patterns, and the dotted backup
                // patterns at the end are removed separately.
                DeleteFiles(storageService.GetDataFolderPath(), "Briveria_*.realm", keepDBMaxDays);
                DeleteFiles(storageService.GetDataFolderPath(), "Briveria_*.realm.lock", keepDBMaxDays);
                DeleteFiles(storageService.GetDataFolderPath(), "Briveria_*.realm.note", keepDBMaxDays);

                DeleteFiles(storageService.GetDataFolderPath(), "BriveriaToken_*.realm", keepDBMaxDays);
                DeleteFiles(storageService.GetDataFolderPath(), "BriveriaToken_*.realm.lock", keepDBMaxDays);
                DeleteFiles(storageService.GetDataFolderPath(), "BriveriaToken_*.realm.note", keepDBMaxDays);

                DeleteFiles(storageService.GetDataFolderPath(), "BriveriaStock_*.realm", keepDBMaxDays);
                DeleteFiles(storageService.GetDataFolderPath(), "BriveriaStock_*.realm.lock", keepDBMaxDays);
                DeleteFiles(storageService.GetDataFolderPath(), "BriveriaStock_*.realm.note", keepDBMaxDays);

                DeleteFiles(storageService.GetDataFolderPath(), "Briveria.*.backup.realm", keepDBMaxDays);
                DeleteFiles(storageService.GetDataFolderPath(), "BriveriaToken.*.backup.realm", keepDBMaxDays);
                DeleteFiles(storageService.GetDataFolderPath(), "BriveriaStock.*.backup.realm", keepDBMaxDays);
            }
        }

        public static void DeleteFiles(string directory, string searchPatern, int keepDBMaxDays)
        {
            // GetFiles matches the pattern in this directory only, not in subfolders.
            var dbBackupsToDeleteList = Directory.GetFiles(directory, searchPatern); ;

            DateTime dtLastWrite;
            string deletePath;

            var TimeSpanToKeep = TimeSpan.FromDays(keepDBMaxDays);

            foreach (var dbFile in dbBackupsToDeleteList)
            {
                // Checking if dbFile is older than keepDBMaxDays value
                var fileInfo = new FileInfo(dbFile);
                dtLastWrite = fileInfo.LastWriteTime;
                // Age is measured in local time. With keepDBMaxDays of 7, a file last written 8
                // days ago is deleted and one from 6 days ago is kept; 0 deletes every match with
                // any age above zero.
                if (DateTime.Now - dtLastWrite > TimeSpanToKeep)
                {
                    deletePath = dbFile;
                    try
                    {
                        File.Delete(deletePath);
                        Log.Information("FileHelper.DeleteFiles: {FILE} has been deleted.", deletePath);
                    }
                    catch (Exception e)
                    {
                        // A failed delete is logged, and the loop goes on to the next file.
                        Log.Error(e, "FileHelper:DeleteFiles Failed to delete file {FILE}", deletePath);
                    }
                }
            }
        }
    }
}
