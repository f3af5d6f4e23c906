/*
 * Describes one transport leg with a required mode and identifier and an optional unit code,
 * tracking number and properties. Ignoring case, the member names match plain entries in the
 * transport key arrays of TransmissionConstants.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "transportInformation")]
    public class TransportInformation
    {
        [DataMember(Name = "transportMode", Order = 1, IsRequired = true)]
        public string TransportMode { get; set; }

        [DataMember(Name = "transportIdentifier", Order = 2, IsRequired = true)]
        public string TransportIdentifier { get; set; }

        [DataMember(Name = "individualTransportUnitCode", Order = 3, IsRequired = false)]
        public string? IndividualTransportUnitCode { get; set; }

        [DataMember(Name = "logisticOperatorTrackingNumber", Order = 4, IsRequired = false)]
        public string? LogisticOperatorTrackingNumber { get; set; }

        /// <summary>
        /// Has no Order, so it is written before the four ordered members.
        /// </summary>
        [DataMember(Name = "properties", IsRequired = false)]
        public Properties[]? Properties { get; set; }
    }
}
