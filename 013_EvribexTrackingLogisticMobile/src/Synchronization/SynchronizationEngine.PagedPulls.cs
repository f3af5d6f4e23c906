/*
 * Pulls server-side stock movements and preparation events page by page into the local Realm
 * store, and lists the push, stock-movement and reference-data steps as deferred tasks. Each pull
 * keeps a local `since` cursor, which a local async iterator moves forward as the server reports
 * more pages. The caller writes each page in a Realm transaction that also stores the new cursor.
 * If a sync stops partway, the stored cursor therefore matches the data already written. The step
 * lists only build `Func<Task>` values through `SyncStep`; nothing runs until a caller invokes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Business;
using Evribex.Tracking.Logistic.Mobile.Business.Concepts;
using Evribex.Tracking.Logistic.Mobile.Data.Local;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public partial class SynchronizationEngine
    {
        private async Task PullStockMovements(SynchronizationContext context)
        {
            // The cursor starts at the last stored sync date. It is captured by the iterator
            // below, so the write loop sees the value the iterator has already moved forward.
            DateTimeOffset? since = context.LastServerItemStockMovementSyncDate;

            // Fetches until the server says there is nothing more. If a response or its `More` is
            // null, the loop ends without yielding that response. A final page with `HasMore`
            // false is still yielded before the loop exits.
            async IAsyncEnumerable<List<HBasicStockMovement>> EnumerateStockMovementsSinceDate()
            {
                Boolean hasMore = true;

                while (hasMore)
                {
                    var codesChunks = await this.facade.GetLatestStockMovementsChunked(since);
                    var result = codesChunks;
                    hasMore = result?.More?.HasMore == true;

                    if (result?.More != null)
                    {
                        // The cursor moves before the yield, so the write for this chunk stores
                        // the date that comes after it.
                        since = result.More.Since;
                        yield return result.StockMovements;
                    }
                }
            }

            await foreach (var chunk in EnumerateStockMovementsSinceDate())
            {
                var realm = await RealmInstance.Get();

                context.IncrementProcessedItems(chunk.Count);

                realm.Write(() =>
                {
                    foreach (var stockMovement in chunk)
                    {
                        // Records are keyed by `MiniSgtin`, or by `Code` when it is null, so both
                        // kinds of item share one table.
                        var code = stockMovement.MiniSgtin ?? stockMovement.Code;
                        var itemStockMovement = realm.Find<RLastItemStockMovement>(code);
                        // Keeps the newest movement per key. An incoming event that is equal or
                        // later overwrites the stored one. If either date is null, the lifted `<`
                        // is false, so the record is overwritten too. Example: stored 10:00,
                        // incoming 09:00 is skipped; incoming 10:00 replaces it.
                        if (itemStockMovement == null || !(stockMovement.LastEventDate < itemStockMovement.LastEventDate))
                        {
                            if (itemStockMovement != null)
                            {
                                itemStockMovement.Delta = stockMovement.Delta;
                                itemStockMovement.LastEventDate = stockMovement.LastEventDate;
                                itemStockMovement.LastUpdateDate = stockMovement.LastUpdateDate;
                                realm.Add(itemStockMovement, update: true);
                            }
                            else
                            {
                                realm.Add(new RLastItemStockMovement
                                {
                                    MiniSgtin = code,
                                    Code = stockMovement.Code,
                                    Delta = stockMovement.Delta,
                                    LastUpdateDate = stockMovement.LastUpdateDate,
                                    LastEventDate = stockMovement.LastEventDate
                                }, update: true);
                            }
                        }
                    }

                    // The watermark is written in the same transaction as the chunk, so the two
                    // succeed or fail together.
                    var stockSyncInfo = GetStockSyncInfo(realm);
                    stockSyncInfo.LastStockMovementSyncDate = since;
                    realm.Add(stockSyncInfo, update: true);
                }
                );
            }
        }

        private async Task PullPreparationEvents(SynchronizationContext context)
        {
            DateTimeOffset? since = context.LastServerPreparationEventDate;
            var realm = await RealmInstance.Get();
            var nbProcessedEvents = 0;
            var device = realm.Device;

            // Prefetches: the request for the next page starts before the current page is yielded,
            // so network time overlaps with local writes.
            async IAsyncEnumerable<List<PreparationEvent>> EnumerateLatestPreparationEvents()
            {
                Task<HSomePreparationEvents> pending = null;
                HSomePreparationEvents result = null;
                Boolean isLastChunk = false;
                Int32? skip = null;

                // On the first pass `pending` is null, so that pass only starts the first request
                // and yields nothing. Each later pass awaits it, then yields that page's events.
                while (!isLastChunk)
                {
                    if (pending != null)
                    {
                        result = await pending;

                        var more = result?.More;
                        // A missing `Since` keeps the previous cursor. A missing `More` or a
                        // `HasMore` that is not true ends the loop after this page.
                        since = more?.Since ?? since;
                        isLastChunk = more?.HasMore != true;
                        skip = more?.Skip;
                    }

                    if (!isLastChunk)
                    {
                        pending = this.facade.GetSomePreparationEvents2(since, skip);
                    }

                    // Empty or null event lists are skipped, but paging still continues.
                    if (result?.Events?.Count > 0)
                    {
                        yield return result.Events;
                    }
                }
            }

            await foreach (var batch in EnumerateLatestPreparationEvents())
            {
                realm.Write(() =>
                {
                    PreparationEventExtensions.StorePreparationEvents(realm, batch, this.appContext.TrackingLocation.Id);
                    // Events whose update time equals the date the pull started from are not
                    // counted as processed.
                    nbProcessedEvents += batch.Count(e => e.LastUpdateDateTime != context.LastServerPreparationEventDate);
                    // The device cursor holds the value for the page just yielded, set before the
                    // next request was issued.
                    device.LastServerPreparationEventDate = since;
                });
            }
        }

        /// <summary>
        /// Builds three push steps in fixed order: created documents, then tracking events, then
        /// notifications.
        /// </summary>
        private IEnumerable<Func<Task>> PushSteps(SynchronizationContext context)
        {
            yield return this.SyncStep(SynchronizationSteps.SendingCreatedDocuments, this.PushCreatedDocuments, context, null, true, false, null);
            yield return this.SyncStep(SynchronizationSteps.TrackingData, this.PushTrackingEvents, context, null, true, false, null);
            yield return this.SyncStep(SynchronizationSteps.SendingNotifications, this.PushNotifications, context, null, true, false, null);
        }

        private IEnumerable<Func<Task>> StockMovementSteps(SynchronizationContext context)
        {
            // Unlike the other steps, this one is also given `PullStockMovementsCheck`.
            yield return this.SyncStep(SynchronizationSteps.RetrievingLatestStockMovements, this.PullStockMovements, context, null, true, false, this.PullStockMovementsCheck);
        }

        private IEnumerable<Func<Task>> ReferenceDataSteps(SynchronizationContext context, Lazy<Task> afterMainSequenceSteps)
        {
            // The reload is wrapped in a `Lazy`, so `Value` creates its task only once. Every
            // reader of `reloadStep` shares that one task.
            var reloadStep = SyncExtensions.Lazy<Task>(this.SyncStep(SynchronizationSteps.RequestingSsccCodes, this.ReloadTemplatesAndSettings, context, afterMainSequenceSteps, true, false, null));
            yield return () => reloadStep.Value;
            // The two pulls get the same `reloadStep` instance, tying them to that single reload.
            yield return this.SyncStep(SynchronizationSteps.RequestingSsccCodes, this.PullSsccCodes, context, reloadStep, true, false, null);
            yield return this.SyncStep(SynchronizationSteps.RequestCodeFormats, this.PullCodeFormats, context, reloadStep, true, false, null);
        }
    }
}
