/*
 * Links a master product code to an alternate code for one customer and origin system, with the
 * record's creation and last update times.
 */
using System;

namespace Evribex.Tracking.Repository.Transmission.Messages
{
    public class ProductMessageMappingV2
    {
        public string? MasterProductCode { get; set; }

        public string? AlternateProductCode { get; set; }

        public string? CustomerCode { get; set; }

        public string? SystemOrigin { get; set; }

        public DateTimeOffset RecordDate { get; set; }

        public DateTimeOffset LastUpdateDate { get; set; }
    }
}
