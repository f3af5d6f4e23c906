/*
 * Removes expired records from the device's two Realm databases, the main one and the stock one,
 * and reports progress through the title of a progress dialog. CleanUpData is the entry point: it
 * claims a run flag, stamps the start time, runs the data steps in a fixed order through
 * CleanUpExpiredData, then the stock step, and stores a combined result string. Each step turns a
 * retention period in days into a UTC baseline, queries the records older than it, and deletes
 * them inside write transactions, batch by batch. The public Cancelled field is checked before
 * each step and inside the batches, so any step can stop early.
 */
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Microsoft.Extensions.Logging;
using Realms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
	public class DatabaseCleanUpService
	{
		private RealmGate realmGate { get; }
		private RealmStockGate realmStockGate { get; }
		private readonly ILogger logger;
		private readonly IApplicationContext appContext;
		/// <summary>
		/// Reset to false when a run starts and set to true when it ends. A caller can set it to
		/// true while a run is in progress to make the current step stop at its next check.
		/// </summary>
		public bool Cancelled;

		/// <summary>
		/// Holds 0 when idle and 1 while a run is in progress. It is changed only through
		/// Interlocked.Exchange, so two concurrent calls cannot both start a run.
		/// </summary>
		private int runs;

		/// <summary>
		/// Batch size to delete (default 20)
		/// </summary>
		private readonly int batchSize = 20;
		/// <summary>
		/// Without a full clean-up, caps the tracked events, the transactional documents and the
		/// aggregation query of a single run at 250 each.
		/// </summary>
		private readonly int numberEventToDelete = 250;
		/// <summary>
		/// Maximum orphan items fetched in one cycle of DeleteOrphanByBatch; orphanBatchSize is how
		/// many of them are removed in each write transaction.
		/// </summary>
		private readonly int numberOrphanToDelete = 25000;
		private readonly int orphanBatchSize = 1000;		

		/// <summary>
		/// Numbers the cycles of DeleteOrphanByBatch within one run; it is reset to 0 by
		/// CleanUpExpiredOrphpanData and used for the progress text and the periodic log.
		/// </summary>
		private int orphanCycleCount;		

		public DatabaseCleanUpService(ILogger<DatabaseCleanUpService> logger, IApplicationContext appContext, RealmGate realmGate, RealmStockGate realmStockGate)
		{
			this.logger = logger;
			this.appContext = appContext;
			this.realmGate = realmGate;
			this.realmStockGate = realmStockGate;
		}

		public bool IsRunning => runs != 0;        
		public void CleanUpData(IProgressDialog dlg, bool fullCleanUp = false)
		{
			// Nothing runs while a sync is ongoing; the flag is left as it is.
			if (appContext.SyncOnGoing)
			{
				return;
			}

			// Exchange stores 1 and returns the previous value, so a second caller sees 1 and
			// leaves before the try, without touching the flag, the dialog or the screen setting.
			int status = Interlocked.Exchange(ref runs, 1);
			if (status != 0)
			{
				return;
			}

			logger.LogInformation("CleanUpData started. IsRunning: {IsRunning} - SyncOnGoing: {SyncOnGoing}", IsRunning, appContext.SyncOnGoing);

			Cancelled = false;

			// DeviceDisplay is changed on the main thread because the clean-up itself may run on a
			// background thread; the finally block turns it back off.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => DeviceDisplay.KeepScreenOn = true);

			try
			{
				string expiredDataResult;
				string expiredStockResult;

				using var localInstance = realmGate.GetInstance();

				// The start stamp is written before any deletion, so it is present even if a later
				// step throws; update: true replaces an existing entry with the same key.
				localInstance.Write(() =>
				{
					localInstance.Add(new RApplicationData
					{
						Key = "LastDbCleanUp",
						Value = DateTime.Now.ToString("o", CultureInfo.InvariantCulture),
						KeepOnUnregister = false
					}, update: true);
				});

				expiredDataResult = CleanUpExpiredData(localInstance, logger, dlg, appContext.DeviceSettings.TrackedDataRetentionPeriod, appContext.DeviceSettings.TransactionalDataRetentionPeriod, appContext.DeviceSettings.AggregationRetentionPeriod, batchSize, fullCleanUp);

				using var stockInstance = realmStockGate.GetInstance();

				expiredStockResult = CleanUpExpiredStock(stockInstance, logger, dlg, appContext.DeviceSettings.StockControl, appContext.DeviceSettings.StockControlHistory);

				// When stock control is off the stock part is an empty string, so the stored value
				// is the data result followed by a single space.
				localInstance.Write(() =>
				{
					localInstance.Add(new RApplicationData
					{
						Key = "LastDbCleanUpResult",
						Value = expiredDataResult + " " + expiredStockResult,
						KeepOnUnregister = false
					}, update: true);
				});				
			}
			catch (Exception e)
			{
				logger.LogError(e, "Error in DatabaseCleanUpService.CleanUpData");
				// Rethrown after logging; the finally block still releases the flag and closes the
				// dialog.
				throw;
			}
			finally
			{
				// Releasing runs here lets the next call start even after an exception. Setting
				// Cancelled to true makes any step still checking it stop.
				Interlocked.Exchange(ref runs, 0);
				Cancelled = true;

				logger.LogInformation("CleanUpData ended.");

				// The dialog is disposed here, so a caller must pass a new dialog for every call
				// that actually runs.
				dlg.Hide();
				dlg.Dispose();						

				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => DeviceDisplay.KeepScreenOn = false);
			}
		}

		/// <summary>
		/// The orphan step runs after the event, document and aggregation steps, so items those
		/// steps leave without links can be found in the same run. The orphan and draft steps also
		/// receive the aggregation retention period.
		/// </summary>
		private string CleanUpExpiredData(Realm realm, ILogger logger, IProgressDialog dlg, int trackedDataRetentionPeriod, int transactionalDataRetentionPeriod, int aggregationRetentionPeriod, int batchSize, bool fullCleanUp)
		{
			int countTracking = CleanUpExpiredTrackedData(realm, logger, dlg, trackedDataRetentionPeriod, batchSize, fullCleanUp);
			int countTransactional = CleanUpExpiredTransactionalData(realm, logger, dlg, transactionalDataRetentionPeriod, batchSize, fullCleanUp);
			int countAggregation = CleanUpExpiredAggregationData(realm, logger, dlg, aggregationRetentionPeriod, batchSize, fullCleanUp);
			int countOrphanData = CleanUpExpiredOrphpanData(realm, logger, dlg, aggregationRetentionPeriod, fullCleanUp);
			int countExpiredDrafts = CleanUpExpiredDrafts(realm, dlg, aggregationRetentionPeriod, fullCleanUp);

			return string.Format("Database Clean-Up: {0} tracked data deleted. {1} transactional data deleted. {2} aggregation/disaggregation deleted. {3} orphan items deleted. {4} expired drafts deleted. Clean-up date: {5}", countTracking, countTransactional, countAggregation, countOrphanData, countExpiredDrafts, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Counts the expired last-movement records first and then removes the same query in one
		/// transaction; the returned count is therefore the number found before the removal.
		/// </summary>
		private string CleanUpExpiredStock(Realm stockRealm, ILogger logger, IProgressDialog dlg, StockControlMode stockControlMode, int stockRetentionPeriod)
		{
			if(stockControlMode == StockControlMode.None)
			{
				return "";
			}

			dlg.Title = BuildProgressTitle(Resources.DbCleanUp_StockQuery);
			// Here the retention period is the StockControlHistory setting passed in by
			// CleanUpData.
			var baselineDate = CalculateBaselineDateUtc(stockRetentionPeriod);

			int countStock  = stockRealm.All<RLastItemStockMovement>().Where(s => s.LastEventDate < baselineDate).Count();

			if(countStock > 0)
			{
				var history = stockRealm.All<RLastItemStockMovement>().Where(s => s.LastEventDate < baselineDate);
				stockRealm.Write(() =>
				{
					stockRealm.RemoveRange(history);
				});
			}

			logger.LogInformation("CleanUpExpiredBasicStockData ended. {COUNT} data deleted.", countStock);
			return string.Format("Stock Database Clean-Up: {0} stock movements deleted. Clean-up date: {1}", countStock, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Deletes synchronized events of BriveriaDocument documents older than the retention
		/// period, together with their document. Only event types that cannot be flagged are
		/// removed, excluding Aggregation and Disaggregation, which the aggregation step handles.
		/// </summary>
		private int CleanUpExpiredTrackedData(Realm r, ILogger logger, IProgressDialog dlg, int trackedDataRetentionPeriod, int batchSize, bool fullCleanup)
		{
			var currentCount = 0;
			logger.LogDebug("CleanUpExpiredTrackedData started");
			dlg.Title = BuildProgressTitle(Resources.DbCleanup_TrackedDataQuery);           
			var baselineDate = CalculateBaselineDateUtc(trackedDataRetentionPeriod);

			// Only the names of the non-flaggable types are kept; the two removals leave
			// aggregation events to CleanUpExpiredAggregationData.
			var eventTypesToDelete = r.All<REventTypeDescriptor>().Where(e => e.CanBeFlagged == false).ToListHackP1().Select(e => e.Name).ToList();                             
			eventTypesToDelete.Remove("Aggregation");	
			eventTypesToDelete.Remove("Disaggregation");	

            // find shipment events of synchronized delivery notes that are not fully tracked yet
            var daRelatedEvents = new List<string>();
			var dnDocumentTypeFilter = "DeliveryNote";
			var relatedDNEvents = r.All<REvent>().Filter($"Document.DocumentType == '{dnDocumentTypeFilter}'")
											     .Filter("Document.FullyTracked == false")
											     .Filter("Document.IsSynchronized == true")
                                                 .Where(e => e.EventType == "Shipment");
			// These UIDs protect shipment events of synchronized delivery notes that are not yet
			// fully tracked from deletion below; null UIDs are dropped.
			daRelatedEvents.AddRange(relatedDNEvents.ToListHackP1().Where(e => e.EventUid != null).Select(e => e.EventUid));
			logger.LogDebug("CleanUpExpiredTrackedData begining queries done");			
			var toDeleteEvents = r.All<REvent>().Filter("Document.DocumentType == 'BriveriaDocument'")
                                                .Where(e => e.SyncState == (int)DocumentSynchronizationStatus.Synchronized);

			// The baseline filter is added to the same query, so only synchronized
			// BriveriaDocument events dated before the baseline remain.
			toDeleteEvents = toDeleteEvents.Filter("EventDateTimeUtc < $0", baselineDate);

			// Without fullCleanUp at most numberEventToDelete (250) events are deleted per run; the
			// limit applies after the type and shipment filters, so kept events do not hold it up.
			var eventUids = toDeleteEvents.ToListHackP1().Where(e => eventTypesToDelete.Contains(e.EventType) && !daRelatedEvents.Contains(e.EventUid)).Select(e => e.EventUid)
				.Take(fullCleanup ? int.MaxValue : numberEventToDelete).ToList(); 

			logger.LogDebug("CleanUpExpiredTrackedData event queries done");
			if (Cancelled)
			{
				return 0;
			}

			var totalToDelete = eventUids.Count;
			dlg.Title = BuildProgressTitle(string.Format(Resources.DbCleanUp_TrackedDataDelete, 0, totalToDelete));

			// Each group from Batches is deleted in its own write transaction, so cancelling keeps
			// the groups that were already committed.
			var eventUidBatches = eventUids.Batches(batchSize);

			foreach (var eventUids2 in eventUidBatches)
			{				
				logger.LogDebug("CleanUpExpiredTrackedData: cleanup by batch of {BATCHSIZE}", batchSize);

				r.Write(() =>
				{										
					foreach (var eventUid in eventUids2)
					{
						if (Cancelled)
						{
							return;
						}

						// Events are looked up again by UID, because an earlier deletion in this
						// run may already have removed one; such misses are skipped but still
						// counted.
						var even = r.Find<REvent>(eventUid);

						if (even != null)
						{
							// The document is removed before the event because it is reached
							// through the event's Document property.
							if (even.Document != null)
							{
								//Delete document also
								r.RemoveCascade(even.Document, false);
							}

							r.RemoveCascade(even, true);
						}
					}
				});

				// A group stopped by cancellation keeps the deletions it already made, but its
				// size is not added to currentCount.
				if (Cancelled)
				{
					break;
				}

				currentCount += eventUids2.Count();

				if (currentCount > 0)
				{
					dlg.Title = BuildProgressTitle(string.Format(Resources.DbCleanUp_TrackedDataDelete, currentCount, totalToDelete));
				}
			}

			logger.LogInformation("CleanUpExpiredTrackedData ended. {COUNT} data deleted.", currentCount);
			return currentCount;
		}

		/// <summary>
		/// Returns early if cancelled. It removes synchronized delivery notes, invoices and payment
		/// receipts created before the baseline, together with their local events, and beforehand
		/// clears expired loss-type events.
		/// </summary>
		private int CleanUpExpiredTransactionalData(Realm r, ILogger logger, IProgressDialog dlg, int transactionalDataRetentionPeriod, int batchSize, bool fullCleanup)
		{
			if (Cancelled)
			{
				return 0;
			}

			var currentCount = 0;
			logger.LogDebug("CleanUpExpiredTransactionalData started");
			dlg.Title = BuildProgressTitle(Resources.DbCleanUp_TransactionalDataQuery);
			var baselineDate = CalculateBaselineDateUtc(transactionalDataRetentionPeriod);

			// Synchronized transactional documents (delivery notes, invoices, payment receipts)
            var expiredDocs = r.All<RDocument>().Where(d => (d.DocumentType == "DeliveryNote" || d.DocumentType == "Invoice" || d.DocumentType == "PaymentReceipt") && d.IsSynchronized);
			if (!fullCleanup)
			{
				// SORT runs before LIMIT, so with the 250 cap the most recent expired documents
				// are selected first; a full clean-up drops the LIMIT.
				expiredDocs = expiredDocs.Filter($"CreationDateTimeUtc < $0 SORT(CreationDateTimeUtc DESC) LIMIT({numberEventToDelete})", baselineDate);
			}
			else
			{
				expiredDocs = expiredDocs.Filter("CreationDateTimeUtc < $0 SORT(CreationDateTimeUtc DESC)", baselineDate);
			}
			// A deferred projection over the materialized list; both Count() and Batches enumerate
			// it.
			var eventDocUids = expiredDocs.ToListHackP1().Select(d => d.DocumentUid);
			logger.LogDebug("CleanUpExpiredTransactionalData query executed");
			var totalToDelete = eventDocUids.Count();
			// Synchronized Destruction, Stolen, Burn and Seizure events past the baseline are removed
			// in one transaction with no limit, before the document batches, and are not counted in
			// the result.
			r.Write(() =>
			{
                foreach (var expiredEvent in r.All<REvent>().Where(e => (e.EventType == "Destruction" || e.EventType == "Stolen" || e.EventType == "Burn" || e.EventType == "Seizure") && e.EventDateTimeUtc < baselineDate
                             && e.SyncState == (int)DocumentSynchronizationStatus.Synchronized).ToList())
				{					
					if (expiredEvent.Document != null)
					{
						r.RemoveCascade(expiredEvent.Document, false); //We need to remove document in this process					
					}

					r.RemoveCascade(expiredEvent, true);

					if (Cancelled)
					{
						return;
					}
				}
            });            

			// currentCount adds the size of each completed group, so it also includes documents
			// that were kept because of an unsynchronized dependant or that were no longer found.
			var eventDocUidBatches = eventDocUids.Batches(batchSize);

			foreach (var eventDocUids2 in eventDocUidBatches)
			{

				r.Write(() =>
				{
					foreach (var eventDocUid in eventDocUids2)
					{

						if (Cancelled)
						{
							return;
						}

						var eventDoc = r.Find<RDocument>(eventDocUid);

						if (eventDoc != null)
						{
                            //Don't delete document if any dependant document is not synchronized
                            if (!eventDoc.DependantDocument.Any(d => d.IsSynchronized == false))
                            { 
                                // The document's local events are removed before the document
                                // itself while the document object is still valid.
                                foreach (var innerDocEvent in eventDoc.LocalEvents)
                                {
                                    r.RemoveCascade(innerDocEvent, true);
                                }

                                r.RemoveCascade(eventDoc, false);
                            }
						}
					}
				});

				if (Cancelled)
				{
					break;
				}

				currentCount += eventDocUids2.Count();
				if (currentCount > 0)
				{
					dlg.Title = BuildProgressTitle(string.Format(Resources.DbCleanUp_TransactionalDataDelete, currentCount, totalToDelete));
				}
			}

			logger.LogInformation("CleanUpExpiredTransactionalData ended. {COUNT} data deleted.", currentCount);
			return currentCount;
		}

		/// <summary>
		/// Handles expired items that have aggregated children and no parent. For a parent that has
		/// aggregation events, only the synchronized events and their documents are removed and the
		/// item stays; a parent without such events is removed with RemoveCascade.
		/// </summary>
		private int CleanUpExpiredAggregationData(Realm r, ILogger logger, IProgressDialog dlg, int aggregationRetentionPeriod, int batchSize, bool fullCleanup)
		{
			var currentCount = 0;

			if (Cancelled)
			{
				return currentCount;
			}

			dlg.Title = BuildProgressTitle(Resources.DbCleanUp_AggregationQuery);
			logger.LogDebug("CleanUpExpiredAggregationData started");
			var baselineDateUtc = CalculateBaselineDateUtc(aggregationRetentionPeriod);

            var query = r.All<RItem>().Where(i => i.LastUsedDateUtc < baselineDateUtc);
            if (fullCleanup)
            {
                query = query.Filter("AggregatedChildren.@count > 0");
            }
            else
            {
                // The LIMIT applies to the Realm query, and the in-memory filter for top-level
                // items runs afterwards, so fewer than 250 codes can come back.
                query = query.Filter($"AggregatedChildren.@count > 0 LIMIT({numberEventToDelete})");
            }

            var parentCodes = query.ToListHackP1().Where(a => !a.AggregationParent.Any()).Select(a => a.ItemCode).Distinct().ToList();

			logger.LogDebug("CleanUpExpiredAggregationData query executed");
			var totalToDelete = parentCodes.Count;

			var parentCodesBatches = parentCodes.Batches(batchSize);

			foreach (var parentCodes2 in parentCodesBatches)
			{
				r.Write(() =>
				{
					foreach (var parentCode in parentCodes2)
					{
						if (Cancelled)
						{
							return;
						}

						var parent = r.Find<RItem>(parentCode);

						// IsValid guards against an item already deleted through an earlier
						// cascade in this run.
						if (parent != null && parent.IsValid)
						{							
							var aggregations = parent.Events.Where(e => e.EventType == "Aggregation" || e.EventType == "Disaggregation");
							if (aggregations.Any())
							{
								//Delete events only
								foreach (var evt in aggregations)
								{
									// Unsynchronized aggregation events are left in place, and so
									// is the parent item.
									if(evt.SyncState == (int)DocumentSynchronizationStatus.Synchronized)
									{
									    if(evt.Document != null)
									    {
						                    r.RemoveCascade(evt.Document, false);
									    }
						                    
						                    r.RemoveCascade(evt, true);
									}
								}
							}
							else
							{
								//Delete everything
								r.RemoveCascade(parent, true);
							}							
						}
					}
				});

				if (Cancelled)
				{
					break;
				}

				currentCount += parentCodes2.Count();
				if (currentCount > 0)
				{
					dlg.Title = BuildProgressTitle(string.Format(Resources.DbCleanUp_AggregationDelete, currentCount, totalToDelete));
				}
			}

			logger.LogInformation("CleanUpExpiredAggregationData ended. {COUNT} aggregations deleted.", currentCount);
			return currentCount;
		}

		/// <summary>
		/// Returns 0 at once if cancelled; otherwise it resets the cycle count and delegates to
		/// DeleteOrphanByBatch with the baseline.
		/// </summary>
		private int CleanUpExpiredOrphpanData(Realm r, ILogger logger, IProgressDialog dlg, int aggregationRetentionPeriod, bool fullCleanUp)
		{
			if (Cancelled)
			{
				return 0;
			}

			orphanCycleCount = 0;			
			dlg.Title = BuildProgressTitle(Resources.DbCleanUp_OrphanItemQuery);

			logger.LogDebug("CleanUpExpiredOrphanData started");

			var baselineDateUtc = CalculateBaselineDateUtc(aggregationRetentionPeriod);

			var count = DeleteOrphanByBatch(r, logger, dlg, baselineDateUtc, fullCleanUp);

			logger.LogInformation("CleanUpExpiredOrphpanData ended. {COUNT} orphan Items deleted.", count);			

			return count;
		}

		/// <summary>
		/// Fetches up to numberOrphanToDelete orphan items and removes them in transactions of
		/// orphanBatchSize. In a full clean-up it calls itself until a cycle finds nothing or the
		/// run is cancelled, and adds up the totals of all cycles: for example, cycles finding
		/// 25000, 25000, 10000 and 0 items return 60000.
		/// </summary>
		private int DeleteOrphanByBatch(Realm r, ILogger logger, IProgressDialog dlg, DateTimeOffset aggregationRetentionPeriod, bool fullCleanUp)
		{
			var currentCount = 0;
			var _Number = numberOrphanToDelete;

			orphanCycleCount++;
			// An item counts as an orphan when no event lists it, it has no aggregated children
			// and no other item has it among its children; the last-used date is tested after
			// these Realm filters.
			var orphanItems = r.All<RItem>()
							.Filter("@links.REvent.Items.@count == 0")
							.Filter("AggregatedChildren.@count == 0")
							.Filter($"@links.RItem.AggregatedChildren.@count == 0 LIMIT({_Number})")
							.Where(i => i.LastUsedDateUtc < aggregationRetentionPeriod)
							.ToList();

			var totalToDelete = orphanItems.Count();


			if (totalToDelete <= 0)
			{
				// A cycle that finds nothing ends the recursion and adds 0 to the total.
				return totalToDelete; //Break point of cascading deletion
			}
			
			var elementBatches = orphanItems.Batches(orphanBatchSize);

			foreach (var orphanBatch in elementBatches)
			{
				r.Write(() =>
				{
					foreach (var orphan in orphanBatch)
					{
						r.Remove(orphan);
					}
				});

				if (Cancelled)
				{
					break;
				}

				currentCount += orphanBatch.Count();
				if (currentCount > 0)
				{
					if (fullCleanUp)
					{
						dlg.Title = BuildProgressTitle(string.Format(Resources.DbCleanUp_OrphanItemDeletedBatch, orphanCycleCount, currentCount, totalToDelete));
					}
					else
					{
						dlg.Title = BuildProgressTitle(string.Format(Resources.DbCleanUp_OrphanItemDeleted, currentCount, totalToDelete));
					}
				}
			}

			// Logs on every tenth cycle only, to keep long full clean-ups from flooding the log.
			if (orphanCycleCount % 10 == 0)
			{
				logger.LogInformation("CleanUpExpiredOrphpanData in progress. {COUNT} orphan Items deleted.", currentCount * 10);
			}

			// Without a full clean-up a single cycle runs, so one run removes at most 25000 orphan
			// items.
			if (fullCleanUp && !Cancelled)
			{
				return totalToDelete + DeleteOrphanByBatch(r, logger, dlg, aggregationRetentionPeriod, fullCleanUp);
			}

			return totalToDelete;
		}

		/// <summary>
		/// Removes draft events dated more than one month before now (UTC) in a single transaction
		/// and returns how many there were; the retention period passed in is not used.
		/// </summary>
		private int CleanUpExpiredDrafts(Realm realm, IProgressDialog dialog, int aggregationRetentionPeriod, bool fullCleanUp)
		{
			if (Cancelled)
			{
				return 0;
			}

			logger.LogDebug("CleanUpExpiredDrafts: Querying...");

			dialog.Title = BuildProgressTitle(Resources.DbCleanUp_ExpiredDraftsQuerying);

			var oneMonthAgo = DateTimeOffset.UtcNow.AddMonths(-1);
			// The list is materialized before the write, so the removals do not change the
			// collection being looped over.
			var expiredDrafts = realm.All<REvent>().Where(e => e.EventDateTimeUtc < oneMonthAgo && e.SyncState == (int)DocumentSynchronizationStatus.Draft).ToList();

			logger.LogDebug("CleanUpExpiredDrafts: Found {Count} expired drafts to delete...", expiredDrafts.Count);
			if (expiredDrafts.Count > 0)
			{
				realm.Write(() =>
				{
					foreach (var draft in expiredDrafts)
					{
                        realm.Remove(draft);
					}
				});
			}

			logger.LogDebug("CleanUpExpiredDrafts: Deleted {Count} expired drafts.", expiredDrafts.Count);

			dialog.Title = BuildProgressTitle(string.Format(Resources.DbCleanUp_ExpiredDraftsDeleted, expiredDrafts.Count));
			
            return expiredDrafts.Count;
		}

		/// <summary>
		/// Subtracts the retention period in days from the current UTC time: with 30, the baseline
		/// is 30 days ago; with 0 it is now, so everything older than the call qualifies.
		/// </summary>
		private static DateTimeOffset CalculateBaselineDateUtc(int retentionPeriod)
		{
			return DateTime.UtcNow.AddDays(-1 * retentionPeriod);
		}

        /// <summary>
        /// The result is the running header, a blank line, then the step text and a trailing line
        /// break, which is used as the dialog title.
        /// </summary>
        private static string BuildProgressTitle(string text)
        {
            return Resources.DbCleanup_Running
                + Environment.NewLine
                + Environment.NewLine
                +  text
                + Environment.NewLine;
        }
	}
}
