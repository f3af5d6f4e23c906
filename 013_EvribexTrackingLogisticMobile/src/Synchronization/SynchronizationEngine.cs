/*
 * Runs device synchronization against the backend and records what happened. The public
 * GoSynchronize and GoSynchronizeBackground entry points use the shared appContext.SyncOnGoing
 * flag so that only one run proceeds at a time. They pick a step sequence for the sync type and
 * pass it to Synchronize, which checks connectivity, runs the steps up to four at a time and turns
 * each failure type into an error on the SynchronizationResult. Step methods such as
 * PullDeviceConfiguration and PullTrackingLocationUsers share state through the
 * SynchronizationContext. ResendEvent pushes a single stored event outside that pipeline.
 */
using AutoMapper;

using Evribex.Tracking.Contract;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;

using Microsoft.Extensions.Logging;

using Realms;
using Realms.Exceptions;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using ApplicationData = Evribex.Tracking.Logistic.Mobile.Model.RApplicationData;
using Response = Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Response;
using Evribex.Tracking.Logistic.Mobile.Helpers;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization;

public partial class SynchronizationEngine
{
    private readonly IDeviceInfo deviceInfo;
    private readonly IFacadeService facade;
    private readonly ILogger logger;
    private readonly IApplicationContext appContext;
    private readonly IStorageService storageService;
    private readonly INavigationService navigationService;
    /// <summary>
    /// Held for the steps of the synchronization sequences; none of the methods shown here read it.
    /// </summary>
    private readonly AccessTokenHolder TokenHolder;

    public SynchronizationEngine(ILogger<SynchronizationEngine> logger, IApplicationContext appContext, IFacadeService facade, IDeviceInfo deviceInfo, IStorageService storageService, RealmGate realmGate, RealmStockGate realmStockGate, AccessTokenHolder tokenHolder,
        INavigationService navigationService)
    {
        this.logger = logger;
        this.facade = facade;
        this.deviceInfo = deviceInfo;
        this.storageService = storageService;
        this.appContext = appContext;
        this.navigationService = navigationService;
        Realm = realmGate;
        RealmStock = realmStockGate;

        TokenHolder = tokenHolder;
    }

    /// <summary>
    /// Source of the main Realm instances; each method that uses it opens its own instance and
    /// disposes it when done.
    /// </summary>
    private RealmGate Realm { get; }
    private RealmStockGate RealmStock { get; }
    /// <summary>
    /// getSequence builds the list of step delegates from the fresh context, so every step shares
    /// that context's result, dates and remote config. Every exit path returns
    /// context.SynchronizationResult rather than throwing. The catches map CommunicationException,
    /// TransmissionValidationException, CriticalStepException and any other exception to different
    /// user messages.
    /// </summary>
    private async Task<SynchronizationResult> Synchronize(ISyncDisplay dlg, Func<SynchronizationContext, IEnumerable<Func<Task>>> getSequence)
    {
        var context = new SynchronizationContext(dlg);

        try
        {
            logger.LogInformation("SynchronizeEngine:Synchronize Synchronization started.");
            context.Start(SynchronizationSteps.InitializingSynchronization);

            // With no network, no step runs and the run is reported as failed with a network
            // message. The finally block still clears caches and hides the dialog.
            if (!NetworkService.IsConnected())
            {
                logger.LogInformation("SynchronizeEngine:Synchronize Device IS NOT connected!");

                context.SynchronizationResult.ErrorTitle = Resources.MessageBox_WarningTitle;
                context.SynchronizationResult.ErrorMessage = Resources.Synchronization_NetworkFailureBody;
                context.SynchronizationResult.OverallResult = false;
            }
            else
            {
                // While synchronizing, force the device screen not to go into sleep mode.
                DeviceDisplay.KeepScreenOn = true;

                // ToList evaluates the sequence once, so TotalSteps and the awaited set come from
                // the same delegates.
                var stack = getSequence(context).ToList();
                context.TotalSteps = stack.Count;
                context.End(SynchronizationSteps.InitializingSynchronization);

                // Steps run at most four at a time. A CriticalStepException or a CommunicationException
                // (a step rethrows it as is) ends the wait and surfaces in the catches below.
                await stack.Select(f => f()).WaitAllEventually(parrallelFactor: 4, e => e is CriticalStepException or CommunicationException);
            }

            FinializeSynchronizationStatus(context);
            return context.SynchronizationResult;
        }
        catch (CommunicationException e)
        {
            string message = "SynchronizeEngine:CommunicationException on the synchronization process!";
            // A 401 also arrives from PullDeviceConfiguration when the device status is below 2.
            // Setting SecurityEnrollmentRequired here lets the caller start enrollment again
            // instead of only showing an error.
            if (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                message += " Unauthorized exception (401): set the retry mechanism!";
                context.SetError(e, Resources.Synchronization_FailureForbiddenBody);
                context.SynchronizationResult.SecurityEnrollmentRequired = true;

                new Dictionary<string, string>
                {
                    ["Source"] = GetType().Name,
                    ["Description"] = "A SecurityEnrollmentRequired message was received from the server.",
                    ["HttpStatus"] = e.StatusCode.ToString(),
                };
            }
            else
            {
                context.SetError(e, Resources.Synchronization_FailureBody);
            }

            logger.LogError(e, message);
            return context.SynchronizationResult;
        }
        catch (TransmissionValidationException ex)
        {
            logger.LogError(ex, "SynchronizeEngine:Synchronize Error on the synchronization process!");
            context.SetError(ex, Resources.Synchronization_FailureValidationBody);
            return context.SynchronizationResult;
        }
        catch (CriticalStepException ex)
        {
            var exceptionMessage = ex.ToString();
            var deepException = ex.InnerException;
            // Host resolution, connection reset, socket closed and cancellation failures are
            // logged as warnings, not errors. The inner exception is logged when there is one,
            // because the wrapper's own message adds little.
            if (exceptionMessage.Contains("Unable to resolve host") || exceptionMessage.Contains("Connection reset by peer") || exceptionMessage.Contains("Socket closed") || exceptionMessage.Contains("OperationCanceledException"))
            {
                logger.LogWarning(deepException ?? ex, deepException?.Message ?? ex.Message);
            }
            else
            {
                logger.LogError(deepException ?? ex, deepException?.Message ?? ex.Message);
            }

            context.SynchronizationResult.OverallResult = false;
            // A certificate pin mismatch gets its own message so the user is told the certificate
            // is outdated rather than shown a generic failure.
            if (deepException?.Message == "Pin verification failed")
            {
                context.SetError(ex, Resources.Synchronization_OutdatedCertificate);
            }
            else
            {
                context.SetError(ex, Resources.Synchronization_FailureBody);
            }

            return context.SynchronizationResult;
        }
        catch (Exception e)
        {
            var exceptionMessage = e.ToString();
            if (exceptionMessage.Contains("Unable to resolve host") || exceptionMessage.Contains("Connection reset by peer") || exceptionMessage.Contains("Socket closed"))
            {
                logger.LogWarning(e, e.Message);
            }
            else
            {
                logger.LogError(e, e.Message);
            }

            context.SynchronizationResult.OverallResult = false;
            context.SetError(e, Resources.Synchronization_FailureBody);
            return context.SynchronizationResult;
        }
        finally
        {
            // Runs on every exit, so EndDate is also set for failed and offline runs, and it
            // overwrites the value set by FinializeSynchronizationStatus.
            context.SynchronizationResult.EndDate = DateTime.Now;

            // Restore the device to the default "auto dim" settings.
            DeviceDisplay.KeepScreenOn = false;


            // Clears the resolver caches after every run so lookups made after synchronization do
            // not serve entries from before it.
            DependencyService.Resolve<ResolverEngine>().ClearPaputAndGtinCaches();
            logger.LogInformation("SynchronizeEngine:Synchronize Synchronization ended");
            dlg.Hide();
        }
    }

    /// <summary>
    /// The first delegate refreshes the device settings and returns the two sync-permission flags.
    /// The second clears the context's business-entity date and tags, which makes the next
    /// business-entity pull a full one instead of an incremental one. The returned object is
    /// disposed when PullDeviceConfiguration's using block ends.
    /// </summary>
    private IDisposable EnsuresFullRefreshOfBusinessEntitiesOnSyncWhenConfigChanges(SynchronizationContext context)
    {
        return new SnapshotChangeTriggeredAction(_ =>
        {
            appContext.DeviceSettings.Refresh();
            return new
            {
                appContext.DeviceSettings.AllowsSyncDestWithoutFID,
                appContext.DeviceSettings.AllowsSyncSoldToNoEOID
            };
        }, () =>
        {
            // invalidate last synchronization date to trigger a full refreshof BE, in particular when SoldToEOID setting is modified
            context.LastServerBusinessEntityDate = null;
            context.LastServerBusinessEntityTags = null;
        });
    }

    /// <summary>
    /// When the delegate is called with true, it first copies the current SSCC prefix, extension
    /// digit and index into the context's Old values. It then returns the four SSCC settings as a
    /// snapshot. The second delegate does nothing.
    /// </summary>
    private IDisposable EnsuresFullRefreshOfSsccCodesOnSyncWhenConfigChanges(SynchronizationContext context, Realm realm)
    {
        return new SnapshotChangeTriggeredAction(
            initializeVariables =>
            {
                appContext.DeviceSettings.Refresh();

                if (initializeVariables)
                {
                    context.OldSsccCompanyPrefixValue = appContext.DeviceSettings.SsccCompanyPrefix;
                    context.OldSsccExtensionDigitValue = appContext.DeviceSettings.SsccExtensionDigit;
                    context.OldSsccCurrentIndex = appContext.DeviceSettings.SsccCurrentIndex;
                }

                return new
                {
                    appContext.DeviceSettings.SsccExtensionDigit,
                    appContext.DeviceSettings.SsccCompanyPrefix,
                    appContext.DeviceSettings.SsccFirstSerial,
                    appContext.DeviceSettings.SsccLastSerial
                };
            },
            () =>
            {
            });
    }


    /// <summary>
    /// Any exception here is only logged, so a malformed version string never fails the run. The
    /// upgrade and outdated flags then keep whatever values they had before.
    /// </summary>
    private async Task VerifyVersions(SynchronizationContext context)
    {
        try
        {
            if (context.RemoteDeviceConfig == null)
            {
                context.SynchronizationResult.UpgradeMobileVersion = false;
                context.SynchronizationResult.OutdatedMobileVersion = false;
                return;
            }


            var currentAppVersion = new Version(deviceInfo.PackageVersion.Replace("-unstable", "").Replace("-beta.1+", ".").Replace("-alpha", ""));

            VerifyMobileVersion(context, currentAppVersion);
            context.SynchronizationResult.OutdatedMobileVersion = await VerifyOutdatedVersion(context.RemoteDeviceConfig, currentAppVersion);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "SynchronizationEngine.VerifyMobileVersion");
        }
    }

    /// <summary>
    /// UpgradeMobileVersion is true only when the server's MinimalVersion is strictly greater than
    /// the running version. For example, a minimum of 1.4 against 1.3.9 gives true, and 1.4 against
    /// 1.4 gives false.
    /// </summary>
    private void VerifyMobileVersion(SynchronizationContext context, Version currentAppVersion)
    {
        if (context.RemoteDeviceConfig == null || context.RemoteDeviceConfig.MinimalVersion == null)
        {
            context.SynchronizationResult.UpgradeMobileVersion = false;
            return;
        }

        context.SynchronizationResult.LatestMobileVersion = context.RemoteDeviceConfig.MinimalVersion;
        context.SynchronizationResult.UpgradeMobileVersion = context.RemoteDeviceConfig.MinimalVersion.CompareTo(currentAppVersion) > 0;
    }

    /// <summary>
    /// The parameter shadows the deviceInfo field and holds the remote device config. Before
    /// returning, the method stores both the server minimum and the current version as application
    /// data.
    /// </summary>
    private async Task<bool> VerifyOutdatedVersion(Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Device deviceInfo, Version currentAppVersion)
    {
        if (deviceInfo.MinSupportedVersion == null)
        {
            return false;
        }

        var realm = await Realm.GetInstanceAsync();
        using (realm)
        {
            // Add with update set to true replaces any existing record with the same key, so
            // repeated runs keep a single row per key. KeepOnUnregister marks these rows to be
            // kept when the device is unregistered.
            await realm.WriteEx(() =>
            {
                realm.Add(new ApplicationData
                {
                    Key = "template.MinSupportedVersion",
                    Value = deviceInfo.MinSupportedVersion.ToString(),
                    KeepOnUnregister = true
                }, true);
                realm.Add(new ApplicationData
                {
                    Key = "CurrentVersion",
                    Value = currentAppVersion.ToString(),
                    KeepOnUnregister = true
                }, true);
            });
            // True means the running version is below the server's minimum supported version. For
            // example, a minimum of 2.0 against 1.9.5 returns true.
            return deviceInfo.MinSupportedVersion.CompareTo(currentAppVersion) > 0;
        }
    }

    /// <summary>
    /// Resets NeedsTimeCorrection first, so a run that exits early never carries over a previous
    /// warning.
    /// </summary>
    private void VerifyMobileTime(SynchronizationContext context)
    {
        context.SynchronizationResult.NeedsTimeCorrection = false;
        if (context == null || context.SynchronizationResult == null || context.RemoteDeviceConfig == null || context.SyncStartTime == DateTimeOffset.MinValue)
        {
            return;
        }

        context.SynchronizationResult.ServerUtcDateTime = context.RemoteDeviceConfig.CurrentServerDateTime;

        // Allows a drift of two minutes in either direction. A device start time of 10:00 against
        // a server time of 10:03 gives 3 minutes, which sets the flag, while 10:01:30 does not.
        bool timeOutOfSync = Math.Abs((context.SyncStartTime - context.SynchronizationResult.ServerUtcDateTime).TotalMinutes) > 2;

        // A document event dated in the future also requires a correction, even when the clock
        // drift is within tolerance.
        context.SynchronizationResult.NeedsTimeCorrection = timeOutOfSync || context.HasDocumentEventInFuture;

        if (context.SynchronizationResult.NeedsTimeCorrection)
        {
            logger.LogWarning(
                "Device time is out of sync. Server Time: {ServerUtcDateTime}, Device Time: {DeviceDateTime}",
                context.SynchronizationResult.ServerUtcDateTime,
                context.SyncStartTime);
        }
    }

    /// <summary>
    /// The result is stored in appContext.LastSynchronizationResults before it is classified. Error
    /// means a missing result or OverallResult false, SuccessWithWarning means a non-empty
    /// ValidationErrorSummary, and anything else is Success.
    /// </summary>
    private async Task<SyncResults> GoSynchronize(ISyncDisplay dlg, SyncTypes syncType = SyncTypes.Full)
    {
        if (dlg == null)
        {
            throw new ArgumentNullException("dlg", "Progress Dialog popup cannot be null!");
        }

        // Sent before the run and RefreshMenu after it, so UI subscribers can react at both the
        // start and the end of the run.
        MessagingCenter.Send(this, "SynchronizationOnGoing");
        switch (syncType)
        {
            case SyncTypes.Full:
                appContext.LastSynchronizationResults = await Synchronize(dlg, GetSequence);
                break;
            case SyncTypes.PushOnly:
                appContext.LastSynchronizationResults = await Synchronize(dlg, GetPushOnlySequence);
                break;
            case SyncTypes.LiveNotification:
                appContext.LastSynchronizationResults = await Synchronize(dlg, GetLiveSequence);
                break;
        }

        MessagingCenter.Send(this, "RefreshMenu");

        // The explicit null test is needed because, when the result is null, the null-conditional
        // comparison yields false rather than true.
        if (appContext.LastSynchronizationResults?.OverallResult == false || appContext.LastSynchronizationResults == null)
        {
            return SyncResults.Error;
        }

        if (appContext.LastSynchronizationResults.ValidationErrorSummary != null && appContext.LastSynchronizationResults.ValidationErrorSummary != string.Empty)
        {
            return SyncResults.SuccessWithWarning;
        }

        return SyncResults.Success;
    }

    /// <summary>
    /// Returns Skip without opening a dialog when another run holds SyncOnGoing. Every path that
    /// entered the run, including exceptions, clears the flag again so later runs are not blocked.
    /// </summary>
    public async Task<SyncResults> GoSynchronize(SyncTypes syncType = SyncTypes.Full)
    {
        try
        {
            if (appContext.SyncOnGoing)
            {
                return SyncResults.Skip;
            }

            appContext.SyncOnGoing = true;
            // The progress dialog is disposed when the method returns, after Synchronize has
            // already hidden it in its finally block.
            using var dlg = new SyncProgressDialog("", true);
            var result = await GoSynchronize(dlg, syncType);

            appContext.SyncOnGoing = false;
            return result;
        }
        catch (Exception)
        {
            appContext.SyncOnGoing = false;
            return SyncResults.Error;
        }
    }

    /// <summary>
    /// Same guard and flag handling as GoSynchronize, but it shows a LiveProgressDialog and
    /// defaults to the live-notification sequence.
    /// </summary>
    public async Task<SyncResults> GoSynchronizeBackground(SyncTypes syncType = SyncTypes.LiveNotification)
    {
        try
        {
            if (appContext.SyncOnGoing)
            {
                return SyncResults.Skip;
            }

            appContext.SyncOnGoing = true;
            using var dlg = new LiveProgressDialog();
            var result = await GoSynchronize(dlg, syncType);

            appContext.SyncOnGoing = false;
            return result;
        }
        catch (Exception)
        {
            appContext.SyncOnGoing = false;
            return SyncResults.Error;
        }
    }

    private void FinializeSynchronizationStatus(SynchronizationContext context)
    {
        context.SynchronizationResult.EndDate = DateTime.Now;
    }

    /// <summary>
    /// Returns false unless the event is managed by a realm, has SyncState 1 and is not of type
    /// Unknown, Aggregation or Disaggregation. Only TransmissionValidationException is caught here;
    /// other send errors reach the caller.
    /// </summary>
    public async Task<bool> ResendEvent(REvent evt)
    {
        if (evt == null)
        {
            return false;
        }

        var realm = evt.Realm;

        if (evt.SyncState != 1 || evt.EventType == "Unknown" || evt.EventType == "Aggregation" || evt.EventType == "Disaggregation" || realm == null)
        {
            return false;
        }

        // The callback fills the message items from the event and decides whether the message can
        // be sent. Delivery-note transloading and returns need only an event, while every other
        // type also needs at least one item. A rejected event yields no message, so FirstOrDefault
        // returns null.
        var msg = (await EventSyncMapper.MapEventsToSynchronize<ObjectEvent>(realm, new[] { evt }, (b, e) =>
        {
            b.Items = e.Items.Select(i => i.AsItemBase(evt.EventUid)).ToArray();

            if (e.EventType.Equals("TransLoadingByDeliveryNote", StringComparison.InvariantCultureIgnoreCase)
                || e.EventType.Equals("ReturnByDeliveryNote", StringComparison.InvariantCultureIgnoreCase))
            {
                return b.Event != null;
            }

            return b.Event != null && b.Items != null && b.Items.Any();
        }, logger)).FirstOrDefault();

        if (msg == null)
        {
            return false;
        }

        try
        {
            Response res = await facade.SendStoreEvent(msg);
            // A non-success response leaves the stored event unchanged and returns false.
            if (!res.IsSuccess())
            {
                logger.LogError("SynchronizeEngine:FindStoreEventToSynchronize Error sending msg to the BackEnd! Status: " + res?.Status + ". EventUID: " + msg.Event?.EventUid + ". EventType: " + msg.Event?.EventType);
                return false;
            }

            await realm.WriteEx(() =>
            {
                evt.SyncState = 1;
            });
            return true;
        }
        catch (TransmissionValidationException e)
        {
            logger.LogError(e, "SynchronizeEngine:ResendEvent Error sending msg to the BackEnd! EventUID: {EVENTUID}. EventType: {EVENTTYPE}. TransmissionUID: {TRANSMISSIONUID}. MessageCode: {MessageCode}. ErrorMessage: {TransmissionMessage}", msg.Event?.EventUid, msg.Event?.EventType, msg.Header?.TransmissionUid,
                e.MessageCode, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Both snapshot actions are created before the config is pulled and disposed after it has been
    /// written, so they cover any settings changes caused by the new config. The request passes the
    /// last config date so the server can answer relative to it.
    /// </summary>
    private async Task PullDeviceConfiguration(SynchronizationContext context)
    {
        var realm = await Realm.GetInstanceAsync();
        using (realm)
        using (EnsuresFullRefreshOfBusinessEntitiesOnSyncWhenConfigChanges(context))
        using (EnsuresFullRefreshOfSsccCodesOnSyncWhenConfigChanges(context, realm))
        {
            // Pull the Device config.
            context.RemoteDeviceConfig = await facade.GetDeviceConfiguration(appContext.CurrentDevice.LastServerConfigDate);

            var rd = context.RemoteDeviceConfig;
            if (rd == null)
            {
                logger.LogError("SynchronizeEngine:Synchronize Error receiving Configuration from the BackEnd!");
                throw new Exception("Error receiving configuration from the BackEnd!");
            }

            // Read before the write so it can be checked after the config is stored. Because it is
            // a nullable byte, a null status makes the comparison below false and does not throw.
            byte? deviceStatus = rd.Status;

            // The device with its settings, roles and features is upserted and the label templates
            // are replaced within one write, so readers never see a partial mix of old and new config.
            await realm.WriteEx(() =>
            {
                // Only one device row is kept: the first existing row is updated, or one is
                // created on first sync. PullTrackingLocationUsers relies on this through its
                // Single call.
                var device = realm.All<RDevice>().FirstOrDefault() ?? realm.Add(new RDevice());
                EntityMapper.Map(rd, device, realm);
                device.LastServerConfigDate = rd.CurrentServerDateTime;
                // Reloads the authorization cache from the new roles inside the same write, so
                // permission checks follow the pulled configuration.
                appContext.AuthorizationProvider.RefreshCache(device.Roles);

                // Templates are replaced completely, so a template removed on the server is also
                // removed locally. A null template list leaves the device with no templates.
                realm.RemoveAll<RTemplate>();
                foreach (var t in rd.Templates ?? new List<Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Template>())
                {
                    realm.Add(EntityMapper.Map<RTemplate>(t), true);
                }

                logger.LogInformation("Device Synchronization General status is done for PullDeviceConfiguration");
            });

            // The config is saved before this check. A status below 2 raises a 401
            // CommunicationException, which Synchronize turns into SecurityEnrollmentRequired.
            if (deviceStatus < 2)
            {
                throw new CommunicationException("The device is not active. The device has probably been deleted from the Front-End. Display the unregister process.", HttpStatusCode.Unauthorized);
            }

            // Update the settings to let the UI know that something has changed.
            MessagingCenter.Send(this, "RefreshDeviceSettings");

            // Runs last, after the new remote config has been stored in the context and the realm.
            await VerifyVersions(context);
        }
    }

    /// <summary>
    /// Both lists are fetched from the server with the last user sync date before the realm is
    /// opened.
    /// </summary>
    private async Task PullTrackingLocationUsers(SynchronizationContext context)
    {
        var revokedUsers = await facade.GetTrackingLocationRevokedUsers(context.LastUserSynchDate);
        var addedOrUpdated = await facade.GetTrackingLocationUsers(context.LastUserSynchDate);

        // Operate on the realm.
        var realm = await Realm.GetInstanceAsync();
        using (realm)
        {
            // When both lists are empty, no write happens and the sync date stays the same.
            if (revokedUsers.Count + addedOrUpdated.Count == 0)
            {
                return;
            }

            await realm.WriteEx(() =>
            {
                // Removals run before upserts, so a user returned in both lists ends up stored
                // with the new data.
                if (revokedUsers.Any())
                {
                    foreach (var id in revokedUsers.Select(ru => ru.Id).ToList())
                    {
                        realm.RemoveRange(realm.All<RUser>().Where(r => r.Id == id));
                    }
                }

                if (!addedOrUpdated.Any())
                {
                    return;
                }

                foreach (var ruser in addedOrUpdated.Select(hu => new RUser
                {
                    Id = hu.Id,
                    EmailAddress = hu.EmailAddress,
                    FirstName = hu.FirstName,
                    Flags = hu.Flags,
                    IsAdmin = hu.IsAdmin,
                    LastName = hu.LastName,
                    RoleId = hu.RoleId,
                    PINCode = hu.PINCode,
                    LoginName = hu.LoginName,
                    LastUpdateDate = hu.LastUpdateDate
                }))
                {
                    // Add with update set to true overwrites an existing user with the same Id
                    // instead of failing on a duplicate key.
                    realm.Add(ruser, true);
                }

                // Advances the user sync date to the newest LastUpdateDate received. For example,
                // updates dated the 3rd and the 5th store the 5th. A batch with only revoked users
                // returns earlier and does not advance it.
                context.LastUserSynchDate = addedOrUpdated.OrderByDescending(u => u.LastUpdateDate).Select(u => u.LastUpdateDate).First();
                // Single throws unless exactly one device row exists, and PullDeviceConfiguration
                // keeps it that way.
                realm.All<RDevice>().Single().LastUserSynchDate = context.LastUserSynchDate;
            });
        }
    }
}
