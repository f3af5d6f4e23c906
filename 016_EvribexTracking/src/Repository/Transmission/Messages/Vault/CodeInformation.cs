/*
 * Describes one code as JSON: its unit, type, level, original and item forms, format, alternate
 * codes, status, validity, unit type, batch and aggregation details, and two property sets. Batch
 * data, aggregation data, alternate codes and shared properties nest as their own types. Every
 * field is nullable.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class CodeInformation
    {
        [JsonPropertyName("UnitId")]
        public int? UnitId { get; set; }
        [JsonPropertyName("CodeTypeId")]
        public int? CodeTypeId { get; set; }
        /// <summary>
        /// A single byte here, whereas each AlternateCode holds its level as a byte array.
        /// </summary>
        [JsonPropertyName("CodeLevel")]
        public byte? CodeLevel { get; set; }
        [JsonPropertyName("OriginalCode")]
        public string? OriginalCode { get; set; }
        [JsonPropertyName("ItemCode")]
        public string? ItemCode { get; set; }
        [JsonPropertyName("FormatIdentifier")]
        public string? FormatIdentifier { get; set; }
        [JsonPropertyName("AlternateCodes")]
        public IList<AlternateCode>? AlternateCodes { get; set; }
        [JsonPropertyName("CodeStatus")]
        public int? CodeStatus { get; set; }
        [JsonPropertyName("CodeValidity")]
        public string? CodeValidity { get; set; }
        /// <summary>
        /// UnitTypeId is a byte here but a short on BriveriaProductUnit. Copying from the unit into
        /// this field needs a range check against 0–255.
        /// </summary>
        [JsonPropertyName("UnitTypeId")]
        public byte? UnitTypeId { get; set; }
        [JsonPropertyName("BatchInformation")]
        public BatchInformation? BatchInformation { get; set; }
        [JsonPropertyName("AggregationIdInformation")]
        public AggregationIdInformation? AggregationIdInformation { get; set; }
        /// <summary>
        /// A flat dictionary, while SharedProperties wraps its own dictionary one level deeper in
        /// the JSON.
        /// </summary>
        [JsonPropertyName("Properties")]
        public IDictionary<string, string>? Properties { get; set; }
        [JsonPropertyName("SharedProperties")]
        public SharedProperties? SharedProperties { get; set; }
    }
}
