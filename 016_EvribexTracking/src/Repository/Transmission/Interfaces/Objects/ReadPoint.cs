/*
 * Names a read point by a code with MaxLength(50) and a description with MaxLength(100),
 * serialized in that order.
 */
using System.Runtime.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract(Name = "ReadPoint")]
    public class ReadPoint
    {
        [DataMember(Name = "code", Order = 1)]
        [MaxLength(50)]
        public string Code { get; set; }

        [DataMember(Name = "description", Order = 2)]
        [MaxLength(100)]
        public string Description { get; set; }
    }
}
