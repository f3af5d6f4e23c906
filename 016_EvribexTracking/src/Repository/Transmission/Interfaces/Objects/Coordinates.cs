/*
 * Optional geographic position with accuracy. Each member has the same name under System.Text.Json
 * and data contract serialization, and a missing reading stays null instead of becoming 0.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class Coordinates
    {
        [JsonPropertyName("latitude")]
        [DataMember(Name = "latitude", Order = 1)]
        public float? Latitude { get; set; }

        [JsonPropertyName("longitude")]
        [DataMember(Name = "longitude", Order = 2)]
        public float? Longitude { get; set; }

        [JsonPropertyName("accuracy")]
        [DataMember(Name = "accuracy", Order = 3)]
        public float? Accuracy { get; set; }
    }
}
