/*
 * Applies a batch of aggregation and disaggregation events to the local Realm. For each event, it
 * rebuilds or deletes the parent pack item and its child list. Parent and child keys come from the
 * item code and the item type name, with the raw item code as the fallback. An event older than
 * the newest stored aggregation or disaggregation of the same pack is skipped. The counters passed
 * by reference are incremented in place, and Realm only allows Add and Remove inside a write
 * transaction that the caller opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;
using Realms;
using Serilog;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static partial class AggregationExtensions
    {
        public static void ImportAggregationEvents(this Realm realm, List<HAggEvent> aggregateEvents, bool firstSync, ref int newAggs, ref int removedAggs)
        {
            // Descriptors are loaded once per batch, and each item type id must match exactly one
            // of them; Single throws on none or on duplicates, which aborts the import.
            var itemTypeDescriptors = realm.All<RItemTypeDescriptor>().ToList();
            foreach (var aggregateEvt in aggregateEvents)
                try
                {
                    var aggEvt = aggregateEvt;
                    // An event without a parent cannot be keyed, so it fails here and is rethrown
                    // by the catch below.
                    var parent = aggEvt.Parent ?? throw new InvalidProgramException(@"No parent in aggregation");
                    parent.MinimalSerializedCode =
                        MinimalSerializedCode.FromItemType(parent.ItemCode,
                            itemTypeDescriptors.Single(itd => itd.ItemTypeId == parent.ItemTypeId).Name) ??
                        parent.ItemCode;

                    // On a first sync nothing is looked up, so every aggregation is added as new
                    // and every disaggregation is skipped.
                    var packItem = firstSync ? null : realm.Find<RItem>(parent.MinimalSerializedCode);
                    if (packItem != null)
                    {
                        var lastEvent = packItem.Events.Where(e => e.EventType == "Aggregation" || e.EventType == "Disaggregation").OrderByDescending(e => e.EventDateTimeUtc).FirstOrDefault();
                        // Only a strictly newer stored event wins: a stored event at 10:05 skips
                        // an incoming one at 10:00, but equal times still apply.
                        if (lastEvent?.EventDateTimeUtc > aggEvt.EventDateTimeUtc) continue;
                        // Children are detached first, so an aggregation replaces the old child
                        // list instead of appending to it.
                        packItem.AggregatedChildren.Clear();

                        // A disaggregation deletes the pack item together with its last
                        // aggregation event and that event's document. It counts in removedAggs
                        // only when such an event existed; with no stored pack, it is ignored.
                        if (aggEvt.IsDisaggregation)
                        {
                            realm.Remove(packItem);

                            if (lastEvent != null)
                            {
                                if (lastEvent.Document != null) realm.RemoveCascade(lastEvent.Document);
                                realm.RemoveCascade(lastEvent);
                                removedAggs++;
                            }

                            continue;
                        }
                    }
                    else if (aggEvt.IsDisaggregation) continue;

                    packItem = parent.ToRItem(packItem, aggEvt.EventDateTimeUtc);

                    packItem.AggregatedChildren.AddRange(aggEvt.Children.Select(child =>
                    {
                        child.MinimalSerializedCode = MinimalSerializedCode.FromItemType(
                                                          child.ItemCode,
                                                          itemTypeDescriptors.Single(itd =>
                                                              itd.ItemTypeId == child.ItemTypeId).Name) ??
                                                      child.ItemCode;
                        // Each child is keyed like the parent and reuses a stored item that
                        // already has that key.
                        return child.ToRItem(realm.Find<RItem>(child.MinimalSerializedCode), aggEvt.EventDateTimeUtc);
                    }));

                    // The true flag updates an existing object with the same primary key instead
                    // of failing.
                    realm.Add(packItem, true);
                    newAggs++;
                }
                catch (Exception e)
                {
                    // After logging, the exception is rethrown, so the remaining events of the
                    // batch are not processed.
                    Log.Error(e, "LocalStorage.StoreAggregations Error processing one aggregation/disaggregation. Parent ItemCode: {parent}. Aggregation: {agg}. EventDate: {date}", aggregateEvt.Parent?.ItemCode, aggregateEvt.IsAggregation, aggregateEvt.EventDateTimeUtc);
                    throw;
                }
        }              
    }
}
