/*
 * Builds a crash dump and uploads it. Create copies the text logs, a device info file, optional
 * Realm database backups and config files into a fresh Dump folder under the logs folder. It then
 * zips that folder next to it and returns the zip's path, size and MD5. Upload passes that info to
 * DumpService to start an upload, then sends the zip part by part while advancing a progress
 * dialog, and Delete removes the zip and the Dump folder afterwards. AddInfoToLogs separately
 * writes a file listing of the data, logs and config folders to the log.
 */
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Storage;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Serilog;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Storage, the three Realm gates and the device info serve Create, while DumpService serves
    /// Upload.
    /// </summary>
    public class CrashDump
    {
        private readonly IStorageService storage;
        private readonly RealmGate realmGate;
        private readonly RealmTokenGate realmTokenGate;
        private readonly RealmStockGate realmMovementGate;
        private readonly IDeviceInfo deviceInfo;
        private readonly DumpService dumpService;

        public CrashDump(IStorageService storage,
            RealmGate realmGate,
            RealmTokenGate realmTokenGate,
            RealmStockGate realmMovementGate,
            IDeviceInfo deviceInfo,
            DumpService dumpService)
        {
            this.storage = storage;
            this.realmGate = realmGate;
            this.realmTokenGate = realmTokenGate;
            this.realmMovementGate = realmMovementGate;
            this.deviceInfo = deviceInfo;
            this.dumpService = dumpService;
        }

        /// <summary>
        /// Lists the files and sizes of each existing app folder in a single log entry.
        /// </summary>
        public void AddInfoToLogs()
        {
            var folderInfos = new StringBuilder();
            folderInfos.AppendLine("Briveria folder content");
            this.LogContent(folderInfos, this.storage.GetDataFolderPath());
            this.LogContent(folderInfos, this.storage.GetLogsFolderPath());
            this.LogContent(folderInfos, this.storage.GetConfigFolderPath());
            Log.Information(folderInfos.ToString());
        }

        public async Task<CrashDumpInfo> Create(IProgressDialog dlg, int deviceId, bool includeDatabase)
        {
            Log.Information("CrashDump.Create: Started");
            var dumpFolder = Path.Combine(this.storage.GetLogsFolderPath(), "Dump");
            // Clears any earlier dump so that old files are not zipped again and the copies below
            // do not fail on existing names.
            if (Directory.Exists(dumpFolder))
            {
                Directory.Delete(dumpFolder, true);
            }

            Directory.CreateDirectory(dumpFolder);

            var logsFolder = this.storage.GetLogsFolderPath();
            foreach (var logFile in Directory.GetFiles(logsFolder))
            {
                // Only .txt files at the top level of the logs folder are copied, so earlier zips
                // there are left out.
                if (Path.GetExtension(logFile) == ".txt")
                {
                    File.Copy(logFile, Path.Combine(dumpFolder, Path.GetFileName(logFile)));
                }
            }

            using (var outputFile = File.CreateText(Path.Combine(dumpFolder, "deviceInfo.txt")))
            {
                outputFile.WriteLine("DeviceID: " + deviceId);
                outputFile.WriteLine("DeviceUID: " + this.deviceInfo.GetDeviceId());
                outputFile.WriteLine("DeviceType: " + this.deviceInfo.GetDeviceType());
                outputFile.WriteLine("OSVersion: " + this.deviceInfo.OSVersionDetails());
                outputFile.WriteLine("BriveriaVersion: " + this.deviceInfo.PackageVersion + " (" + this.deviceInfo.PackageBuildNumber + ")");
                // The Realm version written is fixed as "R-30".
                outputFile.WriteLine("RealmDatabaseVersion: " + string.Format("R-{0}", 30));
            }

            // The three Realm databases are backed up into the dump only when includeDatabase is
            // set.
            if (includeDatabase) //briveria data
            {
                this.realmGate.BackupRealmDatabaseFile(Path.Combine(dumpFolder, "Briveria.realm"));
                this.realmTokenGate.BackupRealmDatabaseFile(Path.Combine(dumpFolder, "BriveriaToken.realm"));
                this.realmMovementGate.BackupRealmDatabaseFile(Path.Combine(dumpFolder, "BriveriaStock.realm"));
            }

            var configFolder = this.storage.GetConfigFolderPath();
            if (Directory.Exists(configFolder))
            {
                var configFile = Path.Combine(configFolder, "config.xml");
                if (File.Exists(configFile))
                {
                    File.Copy(configFile, Path.Combine(dumpFolder, "config.xml"));
                }

                var printerFile = Path.Combine(configFolder, "printersettings.config");
                if (File.Exists(printerFile))
                {
                    File.Copy(printerFile, Path.Combine(dumpFolder, "printersettings.config"));
                }
            }


            // Marks the collection step as done. UploadByPart spreads the rest of the progress up
            // toward 95.
            dlg.PercentComplete = 10;

            // The zip sits in the logs folder, outside the folder being zipped. For example,
            // deviceId 42 gives "logs_42_" followed by a 14-digit UTC timestamp and ".zip".
            var zipPath = Path.Combine(logsFolder, string.Format("logs_{0}_{1}.zip", deviceId, DateTime.UtcNow.ToString("yyyyMMddHHmmss")));
            await Task.Run(() =>
            {
                // Zipping runs on a pool thread. It throws if a zip with that name already exists.
                ZipFile.CreateFromDirectory(dumpFolder, zipPath);
            });
            var fi = new FileInfo(zipPath);
            var fSize = fi.Length;
            // The MD5 of the whole zip is sent with StartUpload. DumpFolder is returned so that
            // Delete can remove it.
            using (var md5Hash = System.Security.Cryptography.MD5.Create())
            using (var fileStream = File.OpenRead(zipPath))
            {
                md5Hash.ComputeHash(fileStream);
                Log.Information("CrashDump.Create: done");
                return new CrashDumpInfo { ZipPath = zipPath, ZipMd5 = md5Hash.Hash, ZipSize = fSize, DumpFolder = dumpFolder };
            }
        }

        /// <summary>
        /// Does nothing for null info. Otherwise it starts the upload and sends every part,
        /// throwing if the server returns no plan.
        /// </summary>
        public async Task Upload(IProgressDialog dlg, CrashDumpInfo dumpInfo)
        {
            if (dumpInfo == null)
            {
                return;
            }

            dlg.Title = Resources.About_FeedbackPushFiles;

            var startUploadResponse = await dumpService.StartUpload(dumpInfo);

            if (startUploadResponse == null)
            {
                throw new Exception("Error starting the upload of the dump files.");
            }

            await UploadByPart(dlg, dumpInfo, startUploadResponse);
        }

        /// <summary>
        /// Removes whichever of the zip and the dump folder still exist, each on a pool thread.
        /// Null info is ignored.
        /// </summary>
        public async Task Delete(CrashDumpInfo dumpInfo)
        {
            if (dumpInfo == null)
            {
                return;
            }

            if (dumpInfo.ZipPath != null && File.Exists(dumpInfo.ZipPath))
            {
                await Task.Run(() =>
                {
                    File.Delete(dumpInfo.ZipPath);
                });
            }

            if (dumpInfo.DumpFolder != null && Directory.Exists(dumpInfo.DumpFolder))
            {
                await Task.Run(() =>
                {
                    Directory.Delete(dumpInfo.DumpFolder, true);
                });
            }
        }

        /// <summary>
        /// Splits the zip into PartSize pieces numbered from 0, all read through one FileStream.
        /// For example, a 2,500,000-byte zip with PartSize 1,000,000 is sent as parts 0, 1 and 2,
        /// of 1,000,000, 1,000,000 and 500,000 bytes.
        /// </summary>
        private async Task UploadByPart(IProgressDialog dlg, CrashDumpInfo dumpInfo, StartUploadResponse startUploadResponse)
        {
            using var fs = new FileStream(dumpInfo.ZipPath, FileMode.Open);
            var midProgress = Math.Ceiling(fs.Length * 1.0 / startUploadResponse.PartSize);
            // midProgress is the part count. Each part adds an equal share of the distance from
            // the current percent to 95 into an accumulator.
            var percentageToIncrease = (95 - dlg.PercentComplete) / midProgress;
            var percentage = 0d;
            for (long from = 0; from < fs.Length; from += startUploadResponse.PartSize)
            {
                var length = Math.Min(fs.Length - from, startUploadResponse.PartSize);
                await dumpService.UploadPart(startUploadResponse.DumpId, (int)(from / startUploadResponse.PartSize), fs, from, length);
                percentage += percentageToIncrease;
                // Once the accumulator passes 5, the dialog moves up by 5 and the accumulator
                // keeps the remainder modulo 5, so the bar advances in steps of 5.
                if (percentage > 5)
                {
                    dlg.PercentComplete += 5;
                    percentage %= 5;
                }
            }

            // The rounded leftover is added after the last part.
            dlg.PercentComplete += Convert.ToInt32(percentage);
        }

        /// <summary>
        /// Skips folders that do not exist and lists only top-level files, with sizes in megabytes
        /// of 1024*1024 bytes.
        /// </summary>
        private void LogContent(StringBuilder info, string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }

            info.AppendLine("Folder content '" + folder + "':");
            foreach (var file in Directory.GetFiles(folder))
            {
                var fi = new FileInfo(file);
                info.AppendLine(Path.GetFileName(file) + ": " + (fi.Length / 1024f / 1024f) + " MB");
            }
        }
    }
}
