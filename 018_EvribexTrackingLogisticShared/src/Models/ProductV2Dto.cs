/*
 * Product record that exposes a normalised view of its unit type. Apart from that, it is plain
 * settable data.
 */
using Evribex.Tracking.Logistic.Shared.Extensions;
using System;

namespace Evribex.Tracking.Logistic.Shared.Models
{
    public sealed record ProductV2Dto
    {
        public int ProductId { get; set; }

        public string ProductCode { get; set; }

        public string Description { get; set; }

        public string CustomerCode { get; set; }

        public string SystemOrigin { get; set; }

        public decimal Quantity { get; set; }

        public string BarcodeNumber { get; set; }

        public string BarcodeVariant { get; set; }

        public string DesignMarketCode { get; set; }

        public string DesignMarketDescription { get; set; }

        public byte UnitTypeOrder { get; set; }

        public string UnitType { get; set; }

        /// <summary>
        /// Computed on each read with no backing field, so it is left out of record equality and
        /// follows later UnitType changes. For example, "Outers" gives "Bundle", and a null
        /// UnitType gives null.
        /// </summary>
        public string UnitTypeNormalized => UnitType.AsNormalizedUnitType();
        
        public DateTime ValidFrom { get; set; }

        public bool OverridableByGlobal { get; set; }

        public DateTimeOffset RecordDate { get; set; }

        public DateTimeOffset LastUpdateDate { get; set; }

        public bool IsDeleted { get; set; }
    }
}
