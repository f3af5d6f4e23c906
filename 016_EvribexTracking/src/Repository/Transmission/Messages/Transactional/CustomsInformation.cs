/*
 * Holds one required customs key and value pair. Both strings lack initializers and start as null.
 */
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "customsInformation")]
    public class CustomsInformation
    {
        [DataMember(Name = "key", Order = 1, IsRequired = true)]
        public string Key { get; set; }

        [DataMember(Name = "value", Order = 2, IsRequired = true)]
        public string Value { get; set; }
    }
}
