/*
 * Key and value pair used by headers, batches and quantity elements, compared by value.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{

    [DataContract]
    public class Properties 
    {
        [JsonPropertyName("key")]
        [DataMember(Name = "key")]
        [MaxLength(255)]
        public string Key { get; set; }

        [JsonPropertyName("value")]
        [DataMember(Name = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Case-sensitive ordinal match on both strings; two null keys count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Properties p &&
                   Key == p.Key &&
                   Value == p.Value;
        }

        /// <summary>
        /// Combines both hashes so that equal pairs hash equally. A null string contributes 0, and
        /// the arithmetic wraps in an unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 206514262;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Key);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Value);
            return hashCode;
        }
    }
}
