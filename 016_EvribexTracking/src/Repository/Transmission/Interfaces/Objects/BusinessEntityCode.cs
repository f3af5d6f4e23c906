/*
 * Identifies a business entity by system code and code alone, with the same wire names, orders and
 * MaxLength(50) values as the first two members of BusinessEntity; the overridden Key has no
 * DataMember.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract(Name = "BusinessEntityCode")]
    public class BusinessEntityCode : BusinessEntityBase
    {
        public override string Key { get; set; }

        [JsonPropertyName("systemCode")]
        [DataMember(Name = "systemCode", Order = 1)]
        [MaxLength(50)]
        public string SystemCode { get; set; }

        [JsonPropertyName("code")]
        [DataMember(Name = "code", Order = 2)]
        [MaxLength(50)]
        public string Code { get; set; }
    }
}
