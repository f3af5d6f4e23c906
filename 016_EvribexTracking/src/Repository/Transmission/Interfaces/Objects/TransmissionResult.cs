/*
 * One result message with a type, a numeric code and text. The class is marked both Serializable
 * and DataContract, and the data contract serializer writes its members in Order 1 to 3.
 */
using System;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [Serializable]
    [DataContract(Name = "TransmissionResult")]
    public class TransmissionResult
    {
        [DataMember(Name = "messageType", Order = 1)]
        public string MessageType { get; set; } = null;

        [DataMember(Name = "messageCode", Order = 2)]
        public int MessageCode { get; set; }

        [DataMember(Name = "message", Order = 3)]
        public string Message { get; set; } = null;
    }
}
