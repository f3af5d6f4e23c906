/*
 * The plain scanned-code item, adding only a unit type, whose DataMember gives no Order.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract(Name = "Item")]
    public class Item : CodeItem
    {
        [JsonPropertyName("unitType")]
        [DataMember(Name = "unitType")]
        public string UnitType { get; set; }
    }
}
