/*
 * Builds a diagnostic dump and uploads it after the user confirms. Before the dump is created, it
 * logs a record count for each Realm table. It then asks CrashDump to create the dump and upload
 * it, showing progress in a dialog. The local dump is deleted in every case.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The constructor only stores the injected services.
    /// </summary>
    public class CrashDumpService
    {
        private readonly IApplicationContext appContext;
        private readonly INavigationService navigationService;
        private readonly IFormsInteractionService uiService;
        private readonly CrashDump crashDump;
        private readonly ILogger logger;

        public CrashDumpService(CrashDump crashDump, 
            ILogger<CrashDumpService> logger, 
            IApplicationContext appContext, 
            INavigationService navigationService, 
            IFormsInteractionService uiService)
        {
            this.crashDump = crashDump;
            this.logger = logger;
            this.appContext = appContext;
            this.navigationService = navigationService;
            this.uiService = uiService;
        }

        /// <summary>
        /// The confirmation text depends on whether databases are included. If the user declines,
        /// the method returns before any dialog opens.
        /// </summary>
        public async Task SendCrashDump(bool includeDatabases)
        {
            if (includeDatabases)
            {
                if (!await navigationService.Confirm(Resources.MessageBox_WarningTitle, Resources.About_FeedbackConfirmation,
                    Resources.Yes, Resources.No))
                    return;
            }
            else
            {
                if (!await navigationService.Confirm(Resources.MessageBox_WarningTitle, Resources.About_FeedbackConfirmationWithoutDb,
                    Resources.Yes, Resources.No))
                    return;
            }

            // info is declared outside the try block so that finally can pass it to Delete. It is
            // still null if a failure happens before Create returns.
            CrashDumpInfo? info = null;
            // The using declaration disposes the progress dialog when the method exits.
            using var dlg = PopupDialogs.ShowProgressDialog(Resources.About_FeedbackInitializing, true);
            
            try
            {
                dlg.PercentComplete = 5;
                var logDataBank = "Database info: " + Environment.NewLine;
                logDataBank += $"# BusinessEntities: {appContext.Realm.All<RBusinessEntity>().Count()}" + $"{Environment.NewLine}";
                logDataBank += $"# Documents: {appContext.Realm.All<RDocument>().Count()}" + $"{Environment.NewLine}";
                logDataBank += $"# Events: {appContext.Realm.All<REvent>().Count()}" + $"{Environment.NewLine}";
                logDataBank += $"# Items: {appContext.Realm.All<RItem>().Count()}" + $"{Environment.NewLine}";
                logDataBank += $"# Products: {appContext.Realm.All<RProduct>().Count()}" + $"{Environment.NewLine}";
                logDataBank += $"# TransmissionStatus: {appContext.Realm.All<RTransmissionStatus>().Count()}" + $"{Environment.NewLine}";
                logDataBank += $"# ApplicationData: {appContext.Realm.All<RApplicationData>().Count()}" + $"{Environment.NewLine}";
                logDataBank += $"# SsccCodes: {appContext.Realm.All<RSsccCode>().Count()}" + $"{Environment.NewLine}";
                logDataBank += $"# Users: {appContext.Realm.All<RUser>().Count()}" + $"{Environment.NewLine}";
                logger.LogInformation(logDataBank);

                crashDump.AddInfoToLogs();
                
                // When there is no current device, the device id 0 is used.
                var deviceId = appContext.CurrentDevice?.Id ?? 0;
                info = await crashDump.Create(dlg, deviceId, includeDatabases);

                // Progress moves from 5 before creation, to 30 after creation, to 95 after upload,
                // and to 100 in finally.
                dlg.PercentComplete = 30;

                await crashDump.Upload(dlg, info);

                dlg.Title = Resources.About_FeedbackCleaningFiles;
                dlg.PercentComplete = 95;
                
                uiService.MessageBox(Resources.MessageBox_InformationTitle, Resources.About_SuccessfullFeedback, Resources.Button_Close, (int)DialogResultNotificationActions.None);
            }
            catch (Exception aex)
            {
                logger.LogError(aex, "Feedback error: cannot send the dump.");
                uiService.MessageBox(Resources.MessageBox_ErrorTitle, "An error occurred: " + aex.Message, Resources.Button_Close, (int)DialogResultNotificationActions.None);
            }
            finally
            {
                // Cleanup runs on success and on failure.
                await crashDump.Delete(info);

                dlg.PercentComplete = 100;
            }
        }
    }
}
