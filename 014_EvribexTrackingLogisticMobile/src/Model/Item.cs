using System;
using System.Collections.Generic;
using System.Linq;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// DTO with only business properties to exchange with server
    /// </summary>
    [Table("Items")]
    [Obsolete("Use Realm", true)]
    public class Item
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        [MaxLength(100), Indexed] 
        public string ItemCode { get; set; } // Human Code

        [ForeignKey(typeof(ItemTypeDescriptor))]
        public byte ItemTypeId { get; set; }

        public int Quantity { get; set; }

        /// <summary>
        /// These string columns start as empty rather than null on new instances, so code that
        /// builds items can concatenate or compare them without null checks.
        /// </summary>
        [MaxLength(50), Indexed]
        public string ProductCode { get; set; } = string.Empty; // Normally a string but was int SQL TYPE (see upgrade 8)

        [MaxLength(15)]
        public string ProductBarcode { get; set; }

        [MaxLength(2)]
        public string ProductBarcodeVariant { get; set; }

        public int ProductNbUnits { get; set; }

        [MaxLength(50), Indexed]
        public string ProductUnitType { get; set; } = string.Empty;

        [MaxLength(100)]
        public string ProductUnitTypeLocalized { get; set; } = string.Empty;

        [MaxLength(255)]
        public string ProductDescription { get; set; }

        public DateTimeOffset RecordDate { get; set; }

        public short ItemToEventFlags { get; set; }

        public bool HasUniqueIdentifier { get; set; } = false;

        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public ItemTypeDescriptor ItemType { get; set; }

        /// <summary>
        /// Only read and insert cascade here, so updating or deleting an item never reaches its
        /// events, unlike Event.Items which cascades everything.
        /// </summary>
        [ManyToMany(typeof(ItemToEvent), CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<Event> Events { get; set; }

        // Generic properties (ItemProperties)
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public virtual List<ItemProperty> ItemProperties { get; set; }
        #region Constructors
        /// <summary>
        /// New items start with quantity 1 and the current UTC time. SQLite-net builds loaded rows
        /// through this constructor and then overwrites both with the stored values.
        /// </summary>
        public Item()
        {
            Quantity = 1;
            RecordDate = DateTimeOffset.UtcNow;
        }

        public override string ToString() => ItemCode;

        #endregion

        #region Helper properties

        /// <summary>
        /// Flag to avoid resending the same Unscanned event (e.g. Label event) with all its items at each scan.
        /// </summary>
        [Ignore]
        public bool IsUnscanned { get; set; }

        [Ignore] 
        public string ProductCodeDisplay { get; set; } // Used only for display in VisualItem

        #endregion
    } 
}
