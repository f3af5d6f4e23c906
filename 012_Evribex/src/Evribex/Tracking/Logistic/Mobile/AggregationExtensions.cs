/*
 * Handles disaggregation of aggregated items stored in a Realm database. The parent of an event is
 * the first of its items that has aggregated children. ProcessDisaggregation takes that parent
 * apart: it deletes the parent's aggregation event and that event's document, clears the parent's
 * child list, and deletes child items that are not kept. ProcessPartialDisaggregation calls it
 * with every former child kept. It then rebuilds the parent with only the children that were not
 * scanned, under a new finalized event.
 */
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static partial class AggregationExtensions
    {
        /// <summary>
        /// Returns the first item whose AggregatedChildren list is not empty, or null when there is
        /// none or the sequence is empty.
        /// </summary>
        public static RItem GetParentItemOrDefault(this IEnumerable<RItem> items)
        {
            return items.FirstOrDefault(i => i.AggregatedChildren.Any());
        }
        
        /// <summary>
        /// Does nothing when the event or its Items is null, or when no item in it has children.
        /// codesToKeep is matched by ItemCode, and a null list means no child is kept.
        /// </summary>
        public static void ProcessDisaggregation(this Realms.Realm realm, REvent? disaggregationEvent, List<RItem>? codesToKeep = null)
        {
            if (disaggregationEvent == null || disaggregationEvent.Items == null)
                return;

            var parentItem = GetParentItemOrDefault(disaggregationEvent.Items);

            if (parentItem != null)
            {
                // Delete the aggregation event and document
                var parentAggregationEvent = parentItem.Events.FirstOrDefault(e => e.EventType == "Aggregation");
                // Only the first event of type "Aggregation" is removed. Its document is removed
                // before the event, while the event can still be read.
                if (parentAggregationEvent != null)
                {
                    if (parentAggregationEvent.Document != null)
                        realm.RemoveCascade(parentAggregationEvent.Document);
                    realm.RemoveCascade(parentAggregationEvent);
                }

                // Remove the children
                var childrenCodes = parentItem.AggregatedChildren.Select(i => i.ItemCode).ToList();
                // The child codes are copied before the list is cleared, so each child can still
                // be looked up by code afterwards.
                parentItem.AggregatedChildren.Clear();

                foreach (var childCode in childrenCodes)
                {
                    var childItem = realm.Find<RItem>(childCode);
                    // Codes that no longer resolve to an item are skipped.
                    if (childItem == null || childItem.AggregatedChildren.Any()) // Keep aggregated children to avoid loop issues in the database
                        continue;

                    // A child is deleted only when its code is absent from codesToKeep.
                    if (codesToKeep == null || codesToKeep.All(i => i.ItemCode != childItem.ItemCode))
                    {
                        realm.RemoveCascade(childItem);
                    }
                }

                // Reset the aggregated codes
                if (!parentItem.IsGtinCode())
                {
                    // This runs only when the parent is not a GTIN code, and it resets the
                    // parent's product data to the "unknown/undefined" state.
                    parentItem.ProductCode = "Unknown";

                    parentItem.ProductBarcode = string.Empty;
                    parentItem.ProductBarcodeVariant = string.Empty;
                    parentItem.ProductDescription = Resources.ItemResolver_UnknowProductCode;
                    parentItem.ProductNbUnits = 1; // !!! It's not disaggregate into units !!!
                    parentItem.ProductUnitType = "Undefined";
                    parentItem.ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized("Undefined");
                }
            }
        }

        /// <summary>
        /// For example, if the parent has children A, B and C and the event holds A, then A is
        /// detached and the parent is rebuilt holding B and C. If the event holds A, B and C,
        /// nothing is rebuilt.
        /// </summary>
        public static void ProcessPartialDisaggregation(this Realms.Realm realm, REvent disaggregationEvent, IApplicationContext appContext)
        {
            if (disaggregationEvent == null || disaggregationEvent.Items == null || disaggregationEvent.Document == null)
                return;

            var parentItem = GetParentItemOrDefault(disaggregationEvent.Items);
            if (parentItem == null)
                return;

            // The child list is copied, because ProcessDisaggregation clears
            // parentItem.AggregatedChildren.
            var parentChildrens = parentItem.AggregatedChildren.ToList();
            // The items to detach are children whose code also appears among the event's items,
            // leaving out the parent itself.
            var itemsToRemove = parentChildrens
                .Where(i => disaggregationEvent.Items.Any(di => di.ItemCode == i.ItemCode) && i.ItemCode != parentItem.ItemCode)
                .ToList();

            if (!itemsToRemove.Any())
                return;

            // Every former child is passed as codesToKeep, so ProcessDisaggregation deletes no
            // child item. It only drops the old aggregation event, the document and the links.
            var childrenStillAggregated = parentChildrens.ToList();
            if (childrenStillAggregated == null || !childrenStillAggregated.Any())
                return;

            // Keep the parent data
            var parentCode = parentItem.ProductCode;
            // These fields are restored below, while barcode, barcode variant and unit count keep
            // the values set by ProcessDisaggregation.
            var parentUnitType = parentItem.ProductUnitType;
            var parentUnitTypeLocalized = parentItem.ProductUnitTypeLocalized;
            var parentDescription = parentItem.ProductDescription;

            // Remove the aggregation data
            realm.ProcessDisaggregation(disaggregationEvent, childrenStillAggregated);

            // Recreate the new parent item if some children are still aggregated
            if (!childrenStillAggregated.All(c => itemsToRemove.Any(ir => ir.ItemCode == c.ItemCode)))
            {
                // Add a new disaggregation event with all still aggregated items
                var disaggregationDocument = DocumentExtensions.CreateNewDocument(
                    realm, null, null,
                    string.Empty, appContext, ScanModes.Dispatch, null, true);
                // The new document copies the business entities of the original event's document.
                disaggregationDocument.FullyTracked = true;
                disaggregationDocument.BusinessEntities.AddRange(disaggregationEvent.Document.BusinessEntities);
                var newAggregatedChildren = childrenStillAggregated
                    .Where(i => !itemsToRemove.Any(di => di.ItemCode == i.ItemCode))
                    .ToList();

                // First() throws if the newly created document has no local event.
                var newDisaggregationEvent = disaggregationDocument.LocalEvents.First();
                parentItem.AggregatedChildren.Clear(); // Essential before recreating the parent the database is getting corrupted
                parentItem.AggregatedChildren.AddRange(newAggregatedChildren);
                parentItem.ProductCode = parentCode;
                parentItem.ProductUnitType = parentUnitType;
                parentItem.ProductUnitTypeLocalized = parentUnitTypeLocalized;
                parentItem.ProductDescription = parentDescription;

                // The rebuilt parent is attached to the new event, and the event is marked
                // finalized.
                newDisaggregationEvent.Items.Add(parentItem);
                newDisaggregationEvent.Finalized = true;
            }

            // Remove all items that were disaggregated from the Disaggregation event
            foreach (var itemToRemove in itemsToRemove)
            {
                // Detached children are removed from the original event whether or not the parent
                // was rebuilt.
                disaggregationEvent.Items.Remove(itemToRemove);
            }
        }
    }
}
