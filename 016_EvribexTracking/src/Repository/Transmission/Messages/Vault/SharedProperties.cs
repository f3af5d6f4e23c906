/*
 * Wraps a string dictionary under a Properties JSON member, so it nests one level deeper.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class SharedProperties
    {
        [JsonPropertyName("Properties")]
        public IDictionary<string, string>? Properties { get; set; }
    }
}
