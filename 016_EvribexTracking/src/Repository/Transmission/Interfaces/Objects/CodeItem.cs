/*
 * Gives scanned-code items a single view over two input shapes, plain strings under codes and
 * ScannedCode objects under scannedCodes, read through Codes and its first entry, Code.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public abstract class CodeItem : ItemBase
    {
        public ScannedCode Code => Codes?.FirstOrDefault();

        [JsonPropertyName("codes")]
        [DataMember(Name = "codes", Order = 1)]
        public string[] CodesLegacy { get; set; }

        [JsonPropertyName("scannedCodes")]
        [DataMember(Name = "scannedCodes", Order = 2)]
        public ScannedCode[] ScannedCodes { get; set; }

        [JsonPropertyName("properties")]
        [DataMember(Name = "properties", Order = 5)]
        public Properties[] Properties { get; set; }

        [JsonIgnore]
        public ScannedCode[] Codes
        {
            // Prefers ScannedCodes and wraps the legacy strings only when it is null. For example,
            // codes ["A","B"] yields two new ScannedCode objects on every read, and Code returns
            // the one for "A". The setter writes ScannedCodes only.
            get => ScannedCodes ?? CodesLegacy?.Select(c => new ScannedCode { Code = c })?.ToArray();
            set => ScannedCodes = value;
        }
        
    }
}
