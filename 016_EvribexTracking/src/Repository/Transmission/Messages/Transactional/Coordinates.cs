/*
 * Holds a required latitude and longitude as floats, which keep only about seven significant
 * digits.
 */
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "coordinates")]
    public class Coordinates
    {
        [DataMember(Name = "latitude", Order = 1, IsRequired = true)]
        public float Latitude { get; set; }

        [DataMember(Name = "longitude", Order = 2, IsRequired = true)]
        public float Longitude { get; set; }
    }
}
