/*
 * Carries mobile business entities and a synchronization tag string as JSON. The fixed attribute
 * names keep the wire names even if the properties are renamed.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
namespace Evribex.Tracking.Repository.Transmission.Messages
{
    public class MobileBusinessEntityMessage
    {
     
        [JsonPropertyName("BusinessEntities")]
        public List<MobileBusinessEntity>? BusinessEntities { get; set; }
        [JsonPropertyName("LastSynchronizationTags")]
        public string? LastSynchronizationTags { get; set; }
    }
}
