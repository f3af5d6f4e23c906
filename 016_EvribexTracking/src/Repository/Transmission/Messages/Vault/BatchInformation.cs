/*
 * Describes the production batch behind a code: the generator, production center and line, order,
 * batch code, start and end dates, termination flag, product code, variant and description,
 * destination market, checker code and free properties. Every field is nullable, so a partial
 * batch deserializes without error.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class BatchInformation
    {
        [JsonPropertyName("CodeGeneratorId")]
        public int? CodeGeneratorId { get; set; }

        [JsonPropertyName("ProductionCenterCode")]
        public string? ProductionCenterCode { get; set; }

        [JsonPropertyName("ProductionLineCode")]
        public string? ProductionLineCode { get; set; }

        [JsonPropertyName("OrderNumber")]
        public string? OrderNumber { get; set; }

        [JsonPropertyName("BatchCode")]
        public string? BatchCode { get; set; }

        /// <summary>
        /// Both dates are DateTime values, so no time zone offset travels with them.
        /// </summary>
        [JsonPropertyName("BatchStartDate")]
        public DateTime? BatchStartDate { get; set; }

        [JsonPropertyName("BatchEndDate")]
        public DateTime? BatchEndDate { get; set; }

        /// <summary>
        /// Nullable, so null means unknown rather than false.
        /// </summary>
        [JsonPropertyName("IsBatchTerminated")]
        public bool? IsBatchTerminated { get; set; }

        [JsonPropertyName("ProductCode")]
        public string? ProductCode { get; set; }

        [JsonPropertyName("ProductVariant")]
        public string? ProductVariant { get; set; }

        [JsonPropertyName("ProductDescription")]
        public string? ProductDescription { get; set; }

        [JsonPropertyName("DestinationMarket")]
        public string? DestinationMarket { get; set; }

        [JsonPropertyName("CheckerCode")]
        public string? CheckerCode { get; set; }

        [JsonPropertyName("Properties")]
        public IDictionary<string, string>? Properties { get; set; }
    }
}
