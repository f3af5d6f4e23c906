/*
 * Describes one product record with its id, codes, customer, origin system, unit count and type,
 * barcode, design market, validity start, audit dates and a deletion flag.
 */
using System;

namespace Evribex.Tracking.Repository.Transmission.Messages
{
    public class ProductMessageV2
    {
        public int ProductId { get; set; }

        public string? ProductCode { get; set; }

        public string? Description { get; set; }

        public string? CustomerCode { get; set; }

        public string? SystemOrigin { get; set; }

        public int NbUnits { get; set; }

        public string? BarcodeNumber { get; set; }

        public string? BarcodeVariant { get; set; }

        public string? DesignMarketCode { get; set; }

        public string? DesignMarketDescription { get; set; }

        public string? UnitType { get; set; }

        public string? UnitTypeOriginal { get; set; }

        /// <summary>
        /// ValidFrom is a DateTime, unlike the two DateTimeOffset audit dates below, so no time
        /// zone offset travels with it.
        /// </summary>
        public DateTime ValidFrom { get; set; }

        public DateTimeOffset RecordDate { get; set; }

        public DateTimeOffset LastUpdateDate { get; set; }

        public bool IsDeleted { get; set; }
    }
}
