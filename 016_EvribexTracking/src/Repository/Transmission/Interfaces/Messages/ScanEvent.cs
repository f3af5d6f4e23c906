/*
 * Transmission event that adds where the scan happened: a business entity as the scanning location
 * and a read point. AggregationEvent and ObjectEvent build on it.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{

    [DataContract]
    public class ScanEvent : TransmissionEvent
    {
        [DataMember(Name = "scanningLocation")]
        public BusinessEntityBase ScanningLocation { get; set; }

        [DataMember(Name = "scanningPoint")]
        public ReadPoint ScanningPoint { get; set; }
    }
}
