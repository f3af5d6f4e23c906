/*
 * Holds one alternate code with its type id, level and format. CodeLevel is a byte array, which
 * System.Text.Json writes as a Base64 string.
 */
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class AlternateCode
    {
        [JsonPropertyName("Code")]
        public string? Code { get; set; }

        [JsonPropertyName("CodeTypeId")]
        public int? CodeTypeId { get; set; }

        [JsonPropertyName("CodeLevel")]
        public byte[]? CodeLevel { get; set; }

        [JsonPropertyName("FormatIdentifier")]
        public string? FormatIdentifier { get; set; }
    }
}
