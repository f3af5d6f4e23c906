/*
 * Looks up tracked items in a Realm database and builds or refreshes RItem records from
 * aggregation and dispatch data. FindParentItem finds an item by code and passes its aggregation
 * parents to FindLastParentItem, which falls back to the newest event when there is not exactly
 * one parent. FindTrackedItemByDeliveryNote collects events tied to a delivery note and replays
 * them in time order to get the current item set. Both ToRItem overloads fill in defaults for
 * missing product fields and hand off to CreateRItem, which creates a new item or updates an
 * existing one in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public static class ItemExtensions
    {
        public static RItem FindParentItem(this Realm realm, string minimalSerializedCode)
        {
            // Single throws when no item or more than one item has this code, so the code must be
            // unique in the realm.
            var productItem = realm.All<RItem>().Where(i => i.ItemCode == minimalSerializedCode).Single();
            var parents = productItem.AggregationParent;
            return FindLastParentItem(parents);
        }

        /// <summary>
        /// With exactly one parent that parent is returned. Otherwise the events of all parents are
        /// pooled, and the first item of the newest event by EventDateTimeUtc is returned. No
        /// parents means no events and a null result.
        /// </summary>
        public static RItem FindLastParentItem(this IQueryable<RItem> parents)
        {
            if (parents.Count() == 1)
            {
                return parents.First();
            }

            var parent = parents
                .ToListHackP1()
                .SelectMany(i => i.Events)
                .OrderByDescending(e => e.EventDateTimeUtc)
                .FirstOrDefault();

            if (parent == null)
            {
                return null;
            }

            // Here parent is an event, not an item, and the result is the first item attached to
            // it, or null when Items is null or empty.
            var parentItems = parent.Items;

            return parentItems?.FirstOrDefault();
        }

        /// <summary>
        /// Returns null for a null uid. Otherwise it returns a lazily built sequence, so the
        /// Union/Except chain runs only when the caller enumerates it.
        /// </summary>
        public static IEnumerable<RItem> FindTrackedItemByDeliveryNote(this Realm realm, string deliveryNoteUid,
            DateTimeOffset? from, bool includeDnEvent)
        {
            var events = new List<REvent>();

            if (deliveryNoteUid == null)
            {
                return null;
            }

            IQueryable<REvent> queryDn;
            if (includeDnEvent)
            {
                // These are events recorded on the delivery note itself, and they are added
                // without the date filter applied below.
                var dnEvents = realm.All<REvent>()
                    .Filter("Document.DocumentUid == $0", deliveryNoteUid)
                    .ToListHackP1();

                events.AddRange(dnEvents);

                if (dnEvents.Any())
                {
                    // Picks the latest event by LastUpdateDate, then by EventDateTimeUtc. In a
                    // descending LINQ order, a null LastUpdateDate sorts after every set value.
                    var firstDn = dnEvents
                        .OrderByDescending(e => e.LastUpdateDate)
                        .ThenByDescending(e => e.EventDateTimeUtc)
                        .First();
                    // A from passed by the caller wins. Otherwise related events start at this
                    // note event's update time, or at its event time when no update time is set.
                    from = from ?? firstDn.LastUpdateDate ?? firstDn.EventDateTimeUtc;
                }
            }

            // Matches events whose document lists the delivery note among its related documents.
            queryDn = realm.All<REvent>()
                .Filter("SUBQUERY(Document.RelatedDocuments, $document, $document.DocumentUid == $0).@count > 0", deliveryNoteUid);
            if (from != null)
            {
                queryDn = queryDn
                    .Where(e => e.EventDateTimeUtc >= from);
            }
            events.AddRange(queryDn.ToListHackP1());

            IEnumerable<RItem> items = new List<RItem>();
            // Replaying in time order lets later events override earlier ones. For example, a
            // dispatch at 10:00 with items {A, B} followed by a Return at 11:00 with {B} leaves
            // {A}. Union and Except also drop duplicates.
            foreach (var e in events.OrderBy(e => e.EventDateTimeUtc))
            {
                if (e.EventType == "Return")
                    items = items.Except(e.Items);
                else
                    items = items.Union(e.Items);
            }

            return items;
        }


        public static RItem ToRItem(this HAggItem i, RItem item, DateTimeOffset eventDate)
        {
            // OriginalItemCode is kept only when the raw code differs from the minimal serialized
            // code, and is null otherwise.
            var originalItemCode = i.ItemCode != i.MinimalSerializedCode ? i.ItemCode : null;
            var productCode = i.ProductCode ?? "Unknown";
            var productBarcode = i.ProductBarcode ?? string.Empty;
            var productBarcodeVariant = i.ProductBarcodeVariant ?? string.Empty;
            var productUnitType = i.ProductUnitType ?? "Undefined";
            var productDescription = i.ProductDescription ?? Resources.ItemResolver_UnknowProductCode;

            // The localized unit type is computed from the raw ProductUnitType, which may be null,
            // not from the defaulted value.
            return CreateRItem(item, i.MinimalSerializedCode, originalItemCode, i.ItemTypeId, i.Quantity, productCode,
                productBarcode, productBarcodeVariant, i.ProductNbUnits, productUnitType,
                ResourceHelper.GetUnitTypeLocalized(i.ProductUnitType), productDescription, eventDate);
        }

        public static RItem ToRItem(this HDispatchItem i, RItem item, DateTimeOffset eventDate)
        {
            var originalItemCode = i.ItemCode != i.MinimalSerializedCode ? i.ItemCode : null;
            var productCode = i.ProductCode ?? "Unknown";
            var productBarcode = i.ProductBarcode ?? string.Empty;
            var productBarcodeVariant = i.ProductBarcodeVariant ?? string.Empty;
            var productUnitType = i.ProductUnitType ?? "Undefined";
            var productDescription = i.ProductDescription ?? Resources.ItemResolver_UnknowProductCode;

            return CreateRItem(item, i.MinimalSerializedCode, originalItemCode, i.ItemTypeId, i.Quantity, productCode,
                productBarcode, productBarcodeVariant, i.ProductNbUnits, productUnitType,
                ResourceHelper.GetUnitTypeLocalized(i.ProductUnitType), productDescription, eventDate);
        }

        /// <summary>
        /// A null item produces a new standalone RItem that this method does not add to any realm.
        /// An existing item is updated in place and returned.
        /// </summary>
        private static RItem CreateRItem(RItem item, string minimalSerializedCode, string originalItemCode,
            byte itemTypeId, int quantity, string productCode, string productBarcode, string productBarcodeVariant,
            int productNbUnits, string productUnitType, string productUnitTypeLocalized, string productDescription,
            DateTimeOffset eventDate)
        {
            if (item == null)
            {
                // Item doesn't exist, create new item.
                item = new RItem
                {
                    ItemCode = minimalSerializedCode,
                    OriginalItemCode = originalItemCode,
                    ItemTypeId = itemTypeId,
                    Quantity = quantity,
                    ProductCode = productCode,
                    ProductBarcode = productBarcode,
                    ProductBarcodeVariant = productBarcodeVariant,
                    ProductNbUnits = productNbUnits,
                    ProductUnitType = productUnitType,
                    ProductUnitTypeLocalized = productUnitTypeLocalized,
                    ProductDescription = productDescription,
                    LastUsedDateUtc = eventDate
                };
                return item;
            }

            // Each property is assigned only when its value differs, so matching properties are
            // left untouched.
            if (item.ItemCode != minimalSerializedCode)
            {
                item.ItemCode = minimalSerializedCode;
            }

            if (item.OriginalItemCode != originalItemCode)
            {
                item.OriginalItemCode = originalItemCode;
            }

            if (item.ItemTypeId != itemTypeId)
            {
                item.ItemTypeId = itemTypeId;
            }

            if (item.Quantity != quantity)
            {
                item.Quantity = quantity;
            }

            if (item.ProductCode != productCode)
            {
                item.ProductCode = productCode;
            }

            if (item.ProductBarcode != productBarcode)
            {
                item.ProductBarcode = productBarcode;
            }

            if (item.ProductBarcodeVariant != productBarcodeVariant)
            {
                item.ProductBarcodeVariant = productBarcodeVariant;
            }

            if (item.ProductNbUnits != productNbUnits)
            {
                item.ProductNbUnits = productNbUnits;
            }

            if (item.ProductUnitType != productUnitType)
            {
                item.ProductUnitType = productUnitType;
            }

            // This is recomputed from the defaulted productUnitType, so the
            // productUnitTypeLocalized argument is used only for new items.
            var unitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(productUnitType);
            if (item.ProductUnitTypeLocalized != unitTypeLocalized)
            {
                item.ProductUnitTypeLocalized = unitTypeLocalized;
            }

            if (item.ProductDescription != productDescription)
            {
                item.ProductDescription = productDescription;
            }

            // LastUsedDateUtc is always set to the event date, even when no other property
            // changed.
            item.LastUsedDateUtc = eventDate;

            return item;
        }
    }
}
