/*
 * Reads aggregation data from the legacy SQLite connection and turns pending aggregation and
 * disaggregation events into transmission messages. FindTopLevelAggregationEvent finds the event
 * in which an item code is linked as an aggregated child. GetAggregationsToSync loads pending
 * events with their items, then hands them to LocalStorage's MapEventsToSynchronize with a
 * callback that fills the parent and child items. Item conversion uses the ItemDescriptorService
 * read from LocalStorage at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Evribex.Tracking.Logistic.Mobile.Storage.Extensions;
using Microsoft.Extensions.Logging;
using SQLite;
using SQLiteNetExtensions.Extensions;
using Evribex.Tracking.Logistic;
using Event = Evribex.Tracking.Logistic.Mobile.Model.Event;

namespace Evribex.Tracking.Logistic.Mobile.Storage.Aggregations
{
    [Obsolete]
    internal class OldAggregationStore : IAggregationStore
    {
        private readonly SQLiteConnection db;

        private readonly OldAggregationStoreDependencies storage;
        private readonly ILogger logger;

        private readonly Func<ItemDescriptorService> getItemDescriptorService;

        public OldAggregationStore(LocalStorage storage, SQLiteConnection connection, ILogger logger)
        {
            db = connection;

            // Read through a delegate, so each use gets LocalStorage's current
            // ItemDescriptorService rather than the one present at construction.
            getItemDescriptorService = () => storage.ItemDescriptorService;

            this.storage = new OldAggregationStoreDependencies(storage);
            this.logger = logger;
        }

        private ItemDescriptorService ItemDescriptorService => getItemDescriptorService();

        public Event FindTopLevelAggregationEvent(string itemCode, bool withChildren)
        {
            // Keeps rows where the Items row's ItemToEventFlags has both IsAggregated and IsChild
            // set; the mask test needs both bits, and the same enum value fills the last three
            // placeholders.
            const string sql =
                            "SELECT e.* FROM Events e " +
                            "INNER JOIN ItemToEvent ite on e.Id = ite.EventId " +
                            " INNER JOIN Items i on ite.ItemId = i.Id" +
                            " WHERE i.ItemCode = ? AND e.EventType = ? AND i.ItemToEventFlags >= ? AND(i.ItemToEventFlags & ?) = ?";
            const string eventType = "Aggregation";
            const ItemToEventFlag flag = ItemToEventFlag.IsAggregated | ItemToEventFlag.IsChild;

            // Only the first match is returned, and no match gives null. The SQL has no ORDER BY,
            // so when several rows match, the choice follows SQLite's row order.
            var evnt = db.Query<Event>(sql, itemCode, eventType, flag, flag, flag).FirstOrDefault();
            if (withChildren && evnt != null)
            {
                // The recursive load fills the event's relationships, including those of the
                // children it loads, on the same object.
                db.GetChildren(evnt, true);
            }
            return evnt;
        }

        public List<AggregationEvent> GetAggregationsToSync()
        {
            return MapAggregationEventsIntoMessages(GetAggregationEvents());
        }

        private List<Event> GetAggregationEvents()
        {
            // Pending means SyncState 0 with neither the Updating nor the Deleted flag bit set.
            // Events come with their children, so Items is filled for the mapping step, and
            // aggregations end up ahead of disaggregations in the list.
            var aggregationEvents = db.GetAllWithChildren<Event>(e =>
                e.SyncState == 0 &&
                (e.Flags & (int)EventFlag.Updating) != (int)EventFlag.Updating &&
                (e.Flags & (int)EventFlag.Deleted) != (int)EventFlag.Deleted &&
                e.EventType == "Aggregation");

            var disaggregationEvents = db.GetAllWithChildren<Event>(e =>
                  e.SyncState == 0 &&
                 (e.Flags & (int)EventFlag.Updating) != (int)EventFlag.Updating &&
                 (e.Flags & (int)EventFlag.Deleted) != (int)EventFlag.Deleted &&
                 e.EventType == "Disaggregation");

            aggregationEvents.AddRange(disaggregationEvents);

            return aggregationEvents;
        }

        private List<AggregationEvent> MapAggregationEventsIntoMessages(IEnumerable<Event> events)
        {
            return storage.MapEventsToSynchronize<AggregationEvent>(events, (msg, e) =>
            {
                var item = e.Items.GetParentItemOrDefault();
                if (item == null)
                {
                    logger.LogWarning($"LocalStorage:FindAggregationEventsToSynchronize:<action> FindAggregationEventsToSynchronize: an event is skipped because it has no parent item ! EventId: {e.Id} - {e.EventUid}");
                    return false;
                }
                // A GTIN parent becomes a DeterminedItem with product code and unit type. Any
                // other parent, including one whose type has no descriptor, becomes a plain Item
                // carrying only its scanned code.
                if (ItemDescriptorService.IsGtinCode(item))
                {
                    msg.ParentItem =
                        item.AsDeterminatedItem();
                }
                else
                {
                    msg.ParentItem =
                        item.AsItem();
                }
                // Children are converted one by one through AsItemBase, which turns items without
                // a unique identifier into quantity elements.
                msg.Items =
                    e.Items.OnlyChildren().Select(i => i.AsItemBase(ItemDescriptorService)).ToArray();
                // Any event type other than Aggregation yields true. An Aggregation event yields
                // true only when msg.Event is set and at least one child item was mapped.
                return (e.EventType != "Aggregation" || (msg.Event != null && msg.Items?.Any() == true));
            });
        }
    }

    [Obsolete]
    internal class OldAggregationStoreDependencies
    {
        private readonly LocalStorage storage;

        public OldAggregationStoreDependencies(LocalStorage storage)
        {
            this.storage = storage;
        }

        public List<TEvent> MapEventsToSynchronize<TEvent>(IEnumerable<Event> events, Func<TEvent, Event, bool> finalizeEventMapping) where TEvent : ScanEvent, new()
            => storage.MapEventsToSynchronize<TEvent>(events, finalizeEventMapping);
    }
}
