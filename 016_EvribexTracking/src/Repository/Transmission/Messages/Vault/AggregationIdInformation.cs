/*
 * Holds an optional aggregation id, its generation time, and whether that time is the production
 * date. Every field is nullable.
 */
using System;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class AggregationIdInformation
    {
        [JsonPropertyName("AggregationId")]
        public long? AggregationId { get; set; }

        [JsonPropertyName("GenerationDateTime")]
        public DateTime? GenerationDateTime { get; set; }

        [JsonPropertyName("GenerationDateIsProductionDate")]
        public bool? GenerationDateIsProductionDate { get; set; }
    }
}
