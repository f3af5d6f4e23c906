/*
 * Scanned code with its optional scan time, named only for System.Text.Json. ToString returns the
 * code, or an empty string if Code was set to null.
 */
using System;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{

    public class ScannedCode
    {
        // fields
        [JsonPropertyName("code")]
        public string Code { get; set; } = string.Empty;
        [JsonPropertyName("scanningDateTime")]
        public DateTimeOffset? ScanningDateTime { get; set; }


        public override string ToString() => Code ?? string.Empty;

    }
}
