/*
 * Runs individual synchronization steps against the back end through `facade`. Pull steps bring
 * descriptor types, aggregations, stock movements, preparation events and SSCC codes into local
 * Realm storage. Push steps send device properties, notifications, created documents and tracking
 * events. The steps share a `SynchronizationContext`: it carries the resume dates for each pull
 * and collects the summary and error summary shown to the user. Paged pulls advance a cursor of
 * `Since` plus `Skip` or `LastEventId` until the server reports no more pages, and they write each
 * page in its own write so earlier pages persist. The aggregation, stock and preparation pulls log
 * and report their failures instead of rethrowing. `PullDescriptorTypes` throws on a null
 * response.
 */
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Transmissions;
using Evribex.Tracking.Logistic.Transmissions.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Microsoft.Extensions.Logging;
using Realms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public partial class SynchronizationEngine
    {
        /// <summary>
        /// Requests item and event type descriptors changed since the context's two dates and
        /// upserts them in a single write together with the device's new resume dates. Both kinds
        /// and both dates are committed together or not at all, because nothing is committed before
        /// the final `Commit`.
        /// </summary>
        private async Task PullDescriptorTypes(SynchronizationContext context)
        {
            // Pull descriptor types otherwise product definition will not have all its item types
            TypeDescriptorMessageV2 descriptorTypes = await facade.GetDeviceDescriptorTypesV2(context.LastServerItemTypeDate, context.LastServerEventTypeDate);
            // A null message is treated as a failed call and stops the step with an exception. The
            // other pull steps catch their errors instead.
            if (descriptorTypes is null)
            {
                logger.LogError("SynchronizeEngine:Synchronize Error receiving DescriptorTypes from the BackEnd!");
                throw new Exception("Error receiving DescriptorTypes from the BackEnd!");
            }

            // A descriptor type has effects on the configuration of
            // products (barcodes pivot fields, EC apps, IES apps, STD databases)
            // therefore we need to pull it after the product definition
            // if a new descriptor type is associated to a existing product.
            if ((descriptorTypes.ItemTypes?.Count ?? 0) + (descriptorTypes.EventTypes?.Count ?? 0) == 0)
            {
                // Nothing to update
                return;
            }

            Realms.Realm realm = await Realm.GetInstanceAsync();
            // One write covers both descriptor kinds and the `RDevice` date updates, so the stored
            // dates never run ahead of the stored descriptors.
            using var tran = await realm.BeginWriteExAsync();
            // `Single` requires exactly one `RDevice` in the realm and throws if there are none or
            // several.
            RDevice? device = realm.All<RDevice>().Single();

            if (descriptorTypes.ItemTypes?.Count > 0)
            {
                // The next resume date is the newest `LastUpdateDate` received. For example, types
                // stamped 10:00 and 11:30 make 11:30 the start of the next request.
                context.LastServerItemTypeDate = descriptorTypes.ItemTypes.Max(p => p.LastUpdateDate);
                foreach (HItemTypeDescriptor itemType in descriptorTypes.ItemTypes)
                {
                    // `update: true` replaces an object that has the same primary key instead of
                    // failing, so a re-sent descriptor overwrites the stored one.
                    realm.Add(new RItemTypeDescriptor
                    {
                        ItemTypeId = itemType.ItemTypeId,
                        CodeLengths = itemType.CodeLengths,
                        Description = itemType.Description,
                        FileExtension = itemType.FileExtension,
                        FilteredCharacters = itemType.FilteredCharacters,
                        IsUnlabelled = itemType.IsUnlabelled,
                        LastUpdateDate = itemType.LastUpdateDate,
                        LocalCodeLengths = itemType.LocalCodeLengths,
                        Name = itemType.Name,
                        Priority = itemType.Priority,
                        ProductionCodeName = itemType.ProductionCodeName,
                        RegularExpression = itemType.RegularExpression,
                        SupportAlternateCodes = itemType.SupportAlternateCodes,
                        SupportGroupedDecode = itemType.SupportGroupedDecode
                    }, update: true);
                }
                // Storing the date on the device inside the same write lets a later session resume
                // from it.
                device.LastServerItemTypeDate = context.LastServerItemTypeDate;
                // The summary reports how many item types were received, not how many were
                // actually new.
                context.SynchronizationResult.AppendToSummary(Resources.Synchronization_SummaryItemTypesIn, descriptorTypes.ItemTypes.Count);
            }

            if (descriptorTypes.EventTypes?.Count > 0)
            {
                // Event types follow the same rule as item types: the maximum `LastUpdateDate`
                // received becomes the next resume date.
                context.LastServerEventTypeDate = descriptorTypes.EventTypes.Max(p => p.LastUpdateDate);
                foreach (HEventTypeDescriptor descriptorDTO in descriptorTypes.EventTypes)
                {
                    // The DTO is converted through `EntityMapper`, with `null` as its second
                    // argument, rather than copied field by field like the item types.
                    REventTypeDescriptor descriptorEntity = EntityMapper.Map<REventTypeDescriptor>(descriptorDTO, null);
                    realm.Add(descriptorEntity, update: true);
                }
                device.LastServerEventTypeDate = context.LastServerEventTypeDate;
                context.SynchronizationResult.AppendToSummary(Resources.Synchronization_SummaryEventTypesIn, descriptorTypes.EventTypes.Count);
            }

            // Only here do the descriptors and the device dates become persistent.
            tran.Commit();
        }

        /// <summary>
        /// Pulls aggregation and disaggregation events page by page. A missing resume date marks
        /// the first synchronization. `aggCount` and `disagCount` are passed by reference into each
        /// page's import so they accumulate over all pages.
        /// </summary>
        private async Task PullAggregations(SynchronizationContext context)
        {
            try
            {
                DateTimeOffset? since = context.LastServerAggregationDate;
                // The first-sync flag is sent to the server and passed to the import. It is then
                // replaced by whatever the server returns for the next page.
                bool firstSync = !context.LastServerAggregationDate.HasValue;
                int aggCount = 0;
                int disagCount = 0;

                Realms.Realm realm = await Realm.GetInstanceAsync();
                try
                {
                    // Aggregations/Disaggregations are received page by page from the backEnd; each
                    // page is stored in its own write, so pages already stored stay when a later one fails.
                    long? lastEventId = null;
                    bool hasMore = true;
                    while (hasMore)
                    {
                        // `since`, `firstSync` and `lastEventId` come from the previous page's
                        // `More` block, forming the cursor for this request.
                        var page = await facade.GetSomeAggregations(since, firstSync, lastEventId);
                        if (page?.Events?.Count > 0)
                        {
                            // Empty or null pages skip the write, but the cursor is still read
                            // from `More` below.
                            await realm.WriteEx(() => realm.ImportAggregationEvents(page.Events, firstSync, ref aggCount, ref disagCount));
                        }

                        // The loop ends when the page is null, when `More` is missing, or when
                        // `HasMore` is not true.
                        hasMore = page?.More?.HasMore == true;
                        // Without a `More` block the previous cursor values are kept.
                        if (page?.More != null)
                        {
                            since = page.More.Since;
                            firstSync = page.More.FirstSync;
                            lastEventId = page.More.LastEventId;
                        }

                        // The step label shows the date the next page starts from.
                        context.Update(SynchronizationSteps.RetrievingAggregations, $" {since:dd/MM/yyyy}");
                    }

                    // Summary lines appear only for non-zero counts, formatted with the total
                    // across all pages.
                    if (aggCount > 0)
                    {
                        context.SynchronizationResult.AppendToSummary(string.Format(Resources.Synchronization_SummaryAggregationIn, aggCount));
                    }

                    if (disagCount > 0)
                    {
                        context.SynchronizationResult.AppendToSummary(string.Format(Resources.Synchronization_SummaryDisaggregationIn, disagCount));
                    }

                    // The date the server gave for the next page becomes the start of the next pull.
                    context.LastServerAggregationDate = since;
                }
                finally
                {
                    // The realm is released even when a page request or import throws.
                    realm?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The failure is reported and swallowed, so synchronization goes on. The context's
                // aggregation date is left unchanged, because it is assigned only after the loop
                // completes.
                context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingAggregations);
                logger.LogWarning(ex, "SynchronizeEngine:RetrieveAggregationsError receiving/storing Aggregations/Disaggregation from the BackEnd!");
            }
        }

        /// <summary>
        /// Decides whether stock movements should be pulled. It returns true only when the device's
        /// `StockControl` setting parses to `StockControlMode.Use`. A missing setting, an
        /// unparseable value or any exception (for example `Single` finding no device) yields
        /// false.
        /// </summary>
        private async Task<bool> PullStockMovementsCheck()
        {
            try
            {
                using var realm = await Realm.GetInstanceAsync();
                RDeviceSetting? deviceSettingsSc = realm.All<RDevice>().Single().DeviceSettings.FirstOrDefault(s => s.Name == "StockControl");

                if (deviceSettingsSc is null)
                {
                    return false;
                }

                // `Enum.TryParse` without an ignore-case argument is case-sensitive, so the value
                // must match the enum name's casing or its numeric value.
                return Enum.TryParse(deviceSettingsSc.Value, out StockControlMode scMode) && scMode == StockControlMode.Use;
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "PullStockMovementsCheck default to false");
                return false;
            }
        }

        /// <summary>
        /// Pulls stock movements page by page into the last movement of each item and its history;
        /// failures are logged and reported in the error summary without rethrowing.
        /// </summary>
        private async Task PullStockMovements(SynchronizationContext context)
        {
            try
            {
                int movementsCount = 0;
                // Stock data lives in the separate `RealmStock` store, and its resume date is kept
                // there rather than in the context.
                using var realm = await RealmStock.GetInstanceAsync();
                // A null date asks the server for movements from the beginning.
                DateTimeOffset? since = GetStockSyncInfo(realm).LastStockMovementSyncDate;
                int? skip = null;
                bool hasMore = true;
                while (hasMore)
                {
                    // `skip` is used together with `since` to continue inside a set of movements
                    // that share the resume date.
                    var page = await facade.GetLatestStockMovements(since, skip);
                    // A null page becomes an empty list. The write below still runs and saves the
                    // unchanged resume date, and the loop then stops because `HasMore` is not
                    // true.
                    var movements = page?.Movements ?? new List<HBasicStockMovement>();

                    // Each page is stored in its own write with the date to resume from, so movements
                    // from earlier pages stay stored if a later page fails.
                    await realm.WriteEx(() =>
                    {
                        foreach (var movement in movements)
                        {
                            // Looks up the item's last-movement record by `MiniSgtin` or creates
                            // one. The `MinValue` date guarantees that the first movement seen
                            // always becomes the current one.
                            var last = realm.Find<RLastItemStockMovement>(movement.MiniSgtin)
                                ?? realm.Add(new RLastItemStockMovement { MiniSgtin = movement.MiniSgtin, Code = movement.Code, LastEventDate = DateTimeOffset.MinValue });
                            // Every received movement goes into the history, even when it is older
                            // than the current one. A zero `Delta` is recorded as not out.
                            last.MovementHistory.Add(new RLastItemStockMovementHistory { Out = movement.Delta < 0, LastEventDate = movement.LastEventDate, LastUpdateDate = movement.LastUpdateDate });
                            // `>=` lets a movement with the same date overwrite the current one.
                            // For example, with 10:00 stored, an incoming 10:00 movement replaces
                            // it, while an incoming 09:00 movement only adds history.
                            if (movement.LastEventDate >= last.LastEventDate)
                            {
                                last.Delta = movement.Delta;
                                last.LastEventDate = movement.LastEventDate;
                                last.LastUpdateDate = movement.LastUpdateDate;
                            }
                        }

                        // The cursor is advanced inside the write so the stored resume date
                        // matches the page just applied.
                        hasMore = page?.More?.HasMore == true;
                        // A page without `More.Since` keeps the previous date.
                        since = page?.More?.Since ?? since;
                        skip = page?.More?.Skip;
                        // The sync info record is upserted with the new date in the same write as
                        // the movements.
                        var syncInfo = GetStockSyncInfo(realm);
                        syncInfo.LastStockMovementSyncDate = since;
                        realm.Add(syncInfo, update: true);
                    });

                    movementsCount += movements.Count;
                    // The progress label shows the date the next page will start from.
                    context.Update(SynchronizationSteps.RetrievingLatestStockMovements, $" {since:dd/MM/yyyy}");
                }

                // The count covers every received movement, including ones already present
                // locally, since each page's size is added whole.
                if (movementsCount > 0)
                {
                    string message = string.Format(Resources.Synchronization_SummaryStockMovementsIn, movementsCount);
                    context.SynchronizationResult.AppendToSummary(message);
                    context.ShowStepInfo(message);
                }
            }
            catch (Exception e)
            {
                context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingStockMovements);
                logger.LogWarning(e, "during PullStockMovements");
            }
        }

        /// <summary>
        /// Pulls preparation events page by page and stores each page in its own write.
        /// </summary>
        private async Task PullPreparationEvents(SynchronizationContext context)
        {
            try
            {
                // Starts from the context's date, but progress is saved to the device's
                // `LastServerPreparationEventDate`. The context's own date is not changed here.
                DateTimeOffset? since = context.LastServerPreparationEventDate;
                int nbProcessedEvents = 0;

                Realms.Realm realm = await Realm.GetInstanceAsync();
                try
                {
                    // `Single` requires exactly one `RDevice`; it is read once and updated in each
                    // page's write.
                    RDevice? device = realm.All<RDevice>().Single();
                    // Preparation events are received page by page; Skip goes with Since to page through
                    // events that share the same timestamp.
                    int? skip = null;
                    bool hasMore = true;
                    while (hasMore)
                    {
                        // `skip` works with `since` to continue through events that share one
                        // timestamp.
                        var page = await facade.GetSomePreparationEvents2(since, skip);
                        var batch = page?.Events ?? new List<PreparationEvent>();
                        // The cursor is advanced before the write so the device stores the date
                        // the next page starts from.
                        hasMore = page?.More?.HasMore == true;
                        since = page?.More?.Since ?? since;
                        skip = page?.More?.Skip;
                        await realm.WriteEx(() =>
                        {
                            // Events are stored against the current tracking location's `Id`.
                            realm.StorePreparationEvents(batch, appContext.TrackingLocation.Id);
                            // Events whose `LastUpdateDateTime` equals the starting date are left
                            // out of the count, although they are still stored.
                            nbProcessedEvents += batch.Count(e => e.LastUpdateDateTime != context.LastServerPreparationEventDate);
                            // Saving the device date in the same write as the page means a failure
                            // later keeps earlier pages and their resume point.
                            device.LastServerPreparationEventDate = since;
                        });

                        context.Update(SynchronizationSteps.PreparationEvents, $" {since:dd/MM/yyyy}");
                    }

                    // The summary line is added only when at least one counted event arrived.
                    if (nbProcessedEvents > 0)
                    {
                        context.SynchronizationResult.AppendToSummary(string.Format(Resources.Synchronization_SummaryPreparationEvent, nbProcessedEvents));
                    }
                }
                finally
                {
                    // The realm is disposed whether the loop finishes or throws.
                    realm?.Dispose();
                }
            }
            catch (Exception e)
            {
                // The error summary gets a "not received" prefix on the same line, followed by the
                // preparation-data error. Nothing is rethrown.
                context.SynchronizationResult.AppendToErrorSummaryInSameLine(Resources.Synchronization_SummaryErrorNotReceipt + " ");
                context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorPreparationData);
                logger.LogWarning(e, $"SynchronizeEngine:Synchronize Error receiving preparation event from backEnd! " +
                                     $"lastServerPreparationEventDate: {context.LastServerPreparationEventDate}. ");
            }
        }

        /// <summary>
        /// Refreshes local SSCC pallet codes. It first discards every stored code if the SSCC
        /// configuration moved away from the values recorded in `context`. It then requests a new
        /// range only when no unreserved code is left.
        /// </summary>
        private async Task PullSsccCodes(SynchronizationContext context)
        {
            // Without a previous company prefix there is nothing to compare against, so the step
            // does nothing.
            if (context.OldSsccCompanyPrefixValue == null)
            {
                // Case where we need to synchronize the SSCC codes is after the preparation step.
                // Indeed in that synchronization context we need the device settings.
                return;
            }

            Realms.Realm realm = await Realm.GetInstanceAsync();
            using (realm)
            {
                // Codes are cleared if the prefix changed (ignoring case), the extension digit
                // changed, or the old current index falls outside the new serial range. For
                // example, with first 100, last 199 and old index 250, the range check clears
                // them.
                if (!context.OldSsccCompanyPrefixValue.Equals(appContext.DeviceSettings.SsccCompanyPrefix, StringComparison.InvariantCultureIgnoreCase)
                    || context.OldSsccExtensionDigitValue != appContext.DeviceSettings.SsccExtensionDigit
                    || appContext.DeviceSettings.SsccFirstSerial > context.OldSsccCurrentIndex
                    || appContext.DeviceSettings.SsccLastSerial < context.OldSsccCurrentIndex)
                {
                    await realm.WriteEx(() =>
                    {
                        // Configuration changed, all current SSCC are out of date
                        realm.RemoveAll<RSsccCode>();
                    });
                }

                // New codes are fetched only when SSCC management or Jalvevo pallets are enabled.
                // The clearing above happens regardless of these flags.
                if (appContext.IsSsccManagementEnabled || appContext.IsJalvevoPalletEnabled)
                {
                    // Reserved codes do not count as available, so a store holding only reserved
                    // codes triggers a request.
                    if (!realm.All<RSsccCode>().Where(c => !c.Reserved).Any()) // Not enough local available codes
                    {
                        LabelPrinting response = await facade.GetSsccCodes(appContext.DeviceSettings.SsccRangeSize);
                        // An empty or null message from `CheckLabelPrintingStatus` means the
                        // response is usable.
                        var errorMessage = response.CheckLabelPrintingStatus(true);
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            // Pull new pallets labels from BackEnd
                            using var tran = await realm.BeginWriteExAsync();
                            // The projection is lazy and is enumerated once by the loop that adds
                            // the codes.
                            var rSscadCodes = response.Codes.Select(c => new RSsccCode { Code = c.Code, HumanCode = c.HumanCode });
                            foreach (var rSsccCode in rSscadCodes)
                            {
                                realm.Add(rSsccCode, update: false);
                            }

                            // The summary counts the codes in the response, and the line is added
                            // before the commit.
                            context.SynchronizationResult.AppendToSummary(string.Format(Resources.Synchronization_SummarySsccCodesIn, response.Codes.Count()));
                            tran.Commit();
                        }
                        else
                        {
                            // A bad response is reported as a "not received" line followed by the
                            // status message, and nothing is stored.
                            context.SynchronizationResult.AppendToErrorSummaryInSameLine(Resources.Synchronization_SummaryErrorNotReceipt + " ");
                            context.SynchronizationResult.AppendToErrorSummary(errorMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends device statistics: the number of distinct customer/product code pairs, the
        /// database size, the package version and build, and the last cleanup result. It then
        /// reinitializes the context's synchronization dates from the current device.
        /// </summary>
        private async Task PushDeviceProperties(SynchronizationContext context)
        {
            Realms.Realm realm = await Realm.GetInstanceAsync();
            // `ToList` moves the query into memory before the anonymous projection and `Distinct`.
            // For example, products (C1,P1), (C1,P1) and (C2,P1) give "2". Products with
            // `ProductId` 0 or below are ignored.
            string deviceInfoProductCodes = realm.All<RProduct>()
                    .Where(p => p.ProductId > 0)
                    .ToList()
                    .Select(k => new { CustomerCode = k.CustomerCode, ProductCode = k.ProductCode })
                    .Distinct()
                    .Count().ToString(CultureInfo.InvariantCulture);

            // The value sent is null when no `LastDbCleanUpResult` record exists.
            RApplicationData? appData = realm.Find<RApplicationData>("LastDbCleanUpResult");

            // The size is divided twice by 1024 and formatted with two decimals and the invariant
            // culture, so 5242880 becomes "5.00".
            await facade.StoreDeviceProperties(
                deviceInfo,
                (storageService.GetDatabaseSize(storageService.GetRealmPath()) / 1024f / 1024f).ToString("0.00", CultureInfo.InvariantCulture),
                deviceInfoProductCodes,
                $"{deviceInfo.PackageVersion} ({deviceInfo.PackageBuildNumber})",
                appData?.Value
            );

            // This runs only if the call above did not throw.
            context.InitializeSynchronizationDates(appContext.CurrentDevice);
        }

        /// <summary>
        /// Sends all stored notifications in one request and deletes them locally only after the
        /// back end accepts it. A failed send leaves them for the next synchronization.
        /// </summary>
        private async Task PushNotifications(SynchronizationContext context)
        {
            Realms.Realm realm = await Realm.GetInstanceAsync();
            using var _ = realm;

            var notifications = realm.All<RNotification>();
            // Prevent sending empty requests
            if (!notifications.Any())
            {
                return;
            }

            // Each call gets a fresh transmission id in the "N" format: 32 hex digits without
            // hyphens.
            var notificationPayload = new StoreNotification
            {
                TransmissionUID = Guid.NewGuid().ToString("N"),
                ItemCodeNotifications = notifications
                        .Select(n => new StoreNotification.NotificationPayload
                        {
                            ItemCode = n.ItemCode,
                            FlaggedEventType = n.FlaggedItemType,
                            NotificationType = n.NotificationType
                        })
                        .ToList()
            };

            Response response = await facade.SendStoreNotification(notificationPayload);

            // On error the method returns without deleting anything or adding a summary line.
            if (response.IsError())
            {
                logger.LogError($"SynchronizeEngine:SendNotifications Error sending Notifications to the BackEnd! Status: {response?.Status}. TransmissionUid: {response?.TransmissionUid}");
                return;
            }

            await realm.WriteEx(() =>
            {
                // All `RNotification` objects are deleted in one write once the send succeeds.
                realm.RemoveAll<RNotification>();
            });

            // The count comes from the payload that was sent.
            context.SynchronizationResult.AppendToSummary(string.Format(Resources.Synchronization_SummaryNotificationsSent, notificationPayload.ItemCodeNotifications.Count));
        }

        /// <summary>
        /// Opens a realm for the overload that takes one and disposes it once that overload
        /// finishes.
        /// </summary>
        private async Task PushCreatedDocuments(SynchronizationContext context)
        {
            Realms.Realm realm = await Realm.GetInstanceAsync();
            using (realm)
            {
                await PushCreatedDocuments(
                    context,
                    realm);
            }
        }

        /// <summary>
        /// Sends the created documents through the given realm and turns the counts into summary
        /// lines. It adds one validation line per document type that had errors. The caller owns
        /// the realm.
        /// </summary>
        public async Task PushCreatedDocuments(
            SynchronizationContext context,
            Realms.Realm realm)
        {
            TrackingDataResult trackingDataMessagesResult = await SendCreatedDocuments(
                realm);

            if (trackingDataMessagesResult.NumberOfMsg > 0)
            {
                context.SynchronizationResult.AppendToSummary(
                    string.Format(
                        Resources.Synchronization_SummaryCreatedDocumentsOut,
                        trackingDataMessagesResult.NumberOfMsg));
            }

            if (trackingDataMessagesResult.NumberOfMsgInError > 0)
            {
                context.SynchronizationResult.AppendToErrorSummary(
                    string.Format(
                        Resources.Synchronization_SummaryCreatedDocumentsErrorOut,
                        trackingDataMessagesResult.NumberOfMsgInError));

                // Each type listed in `NumMsgInErrorPerType` gets its own entry from
                // `AddValidationErrorToSummary`.
                foreach (KeyValuePair<string, int> docType in
                    trackingDataMessagesResult.NumMsgInErrorPerType)
                {
                    AddValidationErrorToSummary(
                        context,
                        trackingDataMessagesResult,
                        docType);
                }
            }
        }

        /// <summary>
        /// Sends unsynchronized delivery notes, invoices and payment receipts created on the mobile
        /// device, one at a time, inside a single open write. `IsSynchronized` flags set by
        /// `SendCreatedDocument` are committed together at the end. Each document's failure is
        /// caught so the remaining documents are still sent.
        /// </summary>
        private async Task<TrackingDataResult> SendCreatedDocuments(
            Realms.Realm realm)
        {
            var result = new TrackingDataResult()
            {
                NumberOfMsg = 0,
                NumberOfMsgInError = 0,
                NumMsgPerType = new Dictionary<string, int>(),
                NumItemsPerType = new Dictionary<string, int>(),
                NumMsgInErrorPerType = new Dictionary<string, int>(),
                NumItemsInErrorPerType = new Dictionary<string, int>(),
                ValidationErrorPerType = new Dictionary<string, List<int>>()
            };

            // The query is lazy and is evaluated when the loop enumerates it, inside the write.
            var listOfDocsToSync = realm.All<RDocument>()
                .Where(d => !d.IsSynchronized &&
                    (d.DocumentType == nameof(DocumentTypes.DeliveryNote)
                    || d.DocumentType == nameof(DocumentTypes.Invoice)
                    || d.DocumentType == nameof(DocumentTypes.PaymentReceipt)));

            // The write is opened before sending because `SendCreatedDocument` modifies managed
            // `RDocument` objects.
            var tran = await realm.BeginWriteExAsync();
            try
            {
                foreach (var sourceDocToSync in listOfDocsToSync)
                {
                    try
                    {
                        // Documents not created on the mobile are skipped and appear in no count.
                        if (!sourceDocToSync.CreatedOnMobile)
                        {
                            continue;
                        }

                        await SendCreatedDocument(
                            realm,
                            sourceDocToSync,
                            result);
                    }
                    catch (TransmissionValidationException transmissionValEx)
                    {
                        logger.LogError(
                            transmissionValEx,
                            "SynchronizeEngine:SendCreatedDocuments Error sending msg to the BackEnd! Status: {STATUS} DocumentNumber: {DOCNUMBER}. " +
                            "DocumentType: {DOCTYPE}. " +
                            "DocUID: {DOCUID}. " +
                            "DocDate: {DOCDATE}. " +
                            "MessageCode: {MessageCode}. " +
                            "ErrorMessage: {TransmissionMessage}",
                            transmissionValEx,
                            sourceDocToSync?.DocumentNumber,
                            sourceDocToSync?.DocumentType,
                            sourceDocToSync?.DocumentUid,
                            sourceDocToSync?.CreationDateTimeUtc,
                            transmissionValEx.MessageCode,
                            transmissionValEx.Message);

                        // Validation failures are recorded per document type together with the
                        // server's message code. A missing type is recorded as "Unknown".
                        AddTransmissionErrorToTrackingResult(
                            result,
                            sourceDocToSync?.DocumentType ?? "Unknown",
                            0,
                            new List<int> { transmissionValEx.MessageCode });
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions, such as unsupported or null document types, raise only
                        // the total error count, not any per-type figure.
                        result.NumberOfMsgInError++;

                        logger.LogError(ex, $"SynchronizeEngine:SendCreatedDocuments Error sending document msg to the BackEnd! Status: {ex}. " +
                            $"Document Number: {sourceDocToSync?.DocumentNumber}. " +
                            $"Document Type: {sourceDocToSync?.DocumentType}");
                    }
                }

                // Commit all changes if we've reached here.
                tran.Commit();
                return result;
            }
            finally
            {
                // The write is disposed whether or not `Commit` was reached.
                tran?.Dispose();
            }
        }

        /// <summary>
        /// Picks the send call by document type, posts the mapped document and updates the
        /// counters. Only the delivery-note mapping also receives the realm.
        /// </summary>
        private async Task SendCreatedDocument(
            Realms.Realm realm,
            RDocument sourceDocToSync,
            TrackingDataResult result)
        {
            // A null type throws before any request. The caller's general catch counts it as an
            // error.
            if (sourceDocToSync.DocumentType == null)
            {
                throw new ArgumentOutOfRangeException($"The document type is null. Document cannot be send to the backend. DocumentNumber {sourceDocToSync.DocumentNumber}. DocUID {sourceDocToSync.DocumentUid}.");
            }

            Response response;
            if (sourceDocToSync.DocumentType.Is(DocumentTypes.DeliveryNote))
            {
                response = await facade.SendStoreDeliveryNoteDocument(PreparationDocumentMapper.MapDocumentToDeliveryNoteDocument(sourceDocToSync, appContext.TrackingLocation, realm));
            }
            else if (sourceDocToSync.DocumentType.Is(DocumentTypes.Invoice))
            {
                response = await facade.SendStoreInvoiceDocument(PreparationDocumentMapper.MapDocumentToInvoiceDocument(sourceDocToSync, appContext.TrackingLocation));
            }
            else if (sourceDocToSync.DocumentType.Is(DocumentTypes.PaymentReceipt))
            {
                response = await facade.SendStorePaymentReceiptDocument(PreparationDocumentMapper.MapDocumentToPaymentReceiptContainerDocument(sourceDocToSync, appContext.TrackingLocation));
            }
            else
            {
                throw new ArgumentOutOfRangeException($"The document type {sourceDocToSync.DocumentType} is not supported for posting to the BackEnd.");
            }

            // Marking the document synchronized removes it from later queries once the caller
            // commits.
            if (response.IsSuccess())
            {
                result.NumberOfMsg++;
                sourceDocToSync.IsSynchronized = true;
            }
            else
            {
                // A document that is not accepted keeps `IsSynchronized` false, so the next run
                // sends it again.
                result.NumberOfMsgInError++;
                logger.LogError($"SynchronizeEngine:SendCreatedDocument Error sending document msg to the BackEnd! Status: {response?.Status}. Document Number: {sourceDocToSync.DocumentNumber}. Document Type: {sourceDocToSync.DocumentType}");
            }
        }

        /// <summary>
        /// Opens a realm, passes it to the overload that takes a realm, and disposes it afterwards.
        /// </summary>
        private async Task PushTrackingEvents(SynchronizationContext context)
        {
            Realms.Realm realm = await Realm.GetInstanceAsync();
            using (realm)
            {
                await PushTrackingEvents(context, realm);
            }
        }
    }
}
