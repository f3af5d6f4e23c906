/*
 * Identifies a business entity by its key alone; Key is the only serialized member, named key,
 * with MaxLength(255).
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class BusinessEntityKey : BusinessEntityBase
    {
        [JsonPropertyName("key")]
        [DataMember(Name = "key", Order = 1)]
        [MaxLength(255)]
        public override string Key { get; set; }
    }
}
