/*
 * Batch number with its key and value properties, written in that order by the data contract
 * serializer.
 */
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class BatchInformation
    {
        [DataMember(Name = "batchNumber", Order = 1)]
        public string BatchNumber { get; set; }

        [DataMember(Name="properties", Order = 2)]
        public Properties[] Properties { get; set; }
    }
}
