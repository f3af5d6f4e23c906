/*
 * Defines a tracked item stored in Realm and keyed by ItemCode. It can aggregate child items, and
 * its parents and events are reached through backlinks, not stored fields. Equality and hashing
 * use only ItemCode, compared ordinally. Orphaned is true when no event and no aggregation parent
 * refers to the item. IsReadOnly is false while the item's own events, or its parents' events, are
 * in particular sync states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Newtonsoft.Json;
using Realms;
using Realms.Exceptions;

#nullable enable

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class RItem : RealmObject, ICanBeOrphaned, IEquatable<RItem>
	{
		/// <summary>
		/// Ignored members are not stored in the database, so this starts at 1 on every new
		/// instance.
		/// </summary>
		[Ignored] public int ScannedQuantity { get; set; } = 1;

		[Preserve]
        public RItem()
        {
            Quantity = 1;
            LastUsedDateUtc = DateTimeOffset.UtcNow;
        }

        [PrimaryKey]
        public string ItemCode { get; set; }

        [Indexed]
        public string? OriginalItemCode { get; set; }

        public IList<RItem> AggregatedChildren { get; }

        [Backlink(nameof(AggregatedChildren))]
        public IQueryable<RItem> AggregationParent { get; }

        [Backlink(nameof(REvent.Items))]
        public IQueryable<REvent> Events { get; }

        [Indexed]
        public byte ItemTypeId { get; set; }

        /// <summary>
        /// True only at the top of an aggregation tree: the item has children but no parent.
        /// </summary>
        public bool IsLastParent() => AggregatedChildren.Any() && !AggregationParent.Any();

        public int Quantity { get; set; }

        [Indexed]
        public string ProductCode { get; set; } = string.Empty;

        public string ProductBarcode { get; set; } = string.Empty;

        public string ProductBarcodeVariant { get; set; } = string.Empty;

        [Indexed]
        public string ProductUnitType { get; set; } = string.Empty;

        public string ProductUnitTypeLocalized { get; set; } = string.Empty;

        public int ProductNbUnits { get; set; }

        public string ProductDescription { get; set; } = string.Empty;

        public DateTimeOffset LastUsedDateUtc { get; set; }

        public IList<RScanTime> ScanTimes { get; }

        public override string ToString() => DisplayItemCode;

        public bool Equals(RItem? other) => other != null && other
		    .ItemCode
		    .Equals(ItemCode, StringComparison.Ordinal);

	    /// <summary>
	    /// A null ItemCode hashes to 0. Otherwise the ordinal string hash matches the ordinal
	    /// comparison in Equals.
	    /// </summary>
	    public override int GetHashCode() => ItemCode == null ? 0 : ItemCode.GetHashCode();

        /// <summary>
        /// Falls back to ItemCode when no original code was kept.
        /// </summary>
        [Ignored]
        public string DisplayItemCode => OriginalItemCode ?? ItemCode;

		[Ignored]
        public bool Orphaned
        {
            get
            {
                try
                {
                    if (Events.Any()) return false;
                }
                catch (RealmInvalidObjectException ex)
                {
                    // When the backlink query throws, the error is logged and the item counts as
                    // still referenced, so it is not reported as orphaned.
                    Log.Error(ex, "At least one Event is invalid {ItemCode}", ItemCode);
                    return false;
                }

                try
                {
                    if (AggregationParent.Any()) return false;
                }
                catch (RealmInvalidObjectException ex)
                {
                    // The same rule applies to parents: an invalid parent link keeps the item from
                    // being treated as orphaned.
                    Log.Error(ex, "At least one AggregationParent is invalid {ItemCode}", ItemCode);
                    return false;
                }

                return true;
            }
        }

        [Ignored]
        public bool IsReadOnly
        {
            get
            {
                // Writable when any own event has SyncState 0 or 4, or when any parent has an
                // event with SyncState 0. Otherwise it is read-only.
                if (Events != null && Events.Any(e => e.SyncState == 0 || e.SyncState == 4)
                    || AggregationParent != null && AggregationParent.ToListHackP1().Any(a => a.Events.Any(e => e.SyncState == 0)))
                    return false;

                return true;
            }
        }

        [Ignored]
        public bool IsAlsoParent { get; set; }

        [Ignored]
        public string ProductCodeDisplay { get; set; }

    }
}
